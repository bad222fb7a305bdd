/*
 * A Channel subclass whose only change is that getFormat returns the fixed-point format string
 * "F2", two decimal places.
 */
namespace Garviza.Device
{
    public class TChannel : Channel
    {
        public TChannel(Transmitter trans)
            : base(trans)
        {
        }

        public TChannel()
        {
        }

        public override string getFormat()
        {
            return "F2";
        }
    }
}
