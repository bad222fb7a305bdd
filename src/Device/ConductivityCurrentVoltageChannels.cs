/*
 * Declares three Channel subclasses whose two constructors each pass straight to the base, one
 * with an owning Transmitter and one without; only the first class adds code of its own, a private
 * mapping from a unit code byte to unit text.
 */
using Garviza.Util;


namespace Garviza.Device
{
    public class ConductivityChannel : Channel
    {
        #region constructor
        public ConductivityChannel(Transmitter trans)
            : base(trans)
        {
        }


        public ConductivityChannel()
            : base()
        {
        }

        #endregion

        #region private
        /// <summary>
        /// Codes 0, 1 and 2 give an empty string, mS/cm and uS/cm; any other code gives an error
        /// text followed by the code itself, so 7 gives a text ending in ": 7".
        /// </summary>
        private string ByteToUnit(byte b)
        {
            if (b == 0) return "";
            if (b == 1) return "mS/cm";
            if (b == 2) return "uS/cm";
            return tr.translate("invalidValue", "Ungültiger Wert") + ": " + b;
        }

        #endregion
    }

    public class CurrentChannel : Channel
    {
        #region constructor
        public CurrentChannel(Transmitter trans)
            : base(trans)
        {
        }


        public CurrentChannel()
            : base()
        {
        }

        #endregion

    }

    public class VoltageChannel : Channel
    {
        #region constructor
        public VoltageChannel(Transmitter trans)
            : base(trans)
        {
        }


        public VoltageChannel()
            : base()
        {
        }
        #endregion
    }

}
