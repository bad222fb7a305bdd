using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// One byte read with F32 and written with F33.
    /// </summary>
    public class F32Byte : TVar
    {
        protected byte value;

        public byte Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable from the byte F32 gave.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="value">The byte as F32 gave it.</param>
        /// <param name="index">The F32/F33 index.</param>
        public F32Byte(GarvizaDevice dev, byte value, byte index, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, minWriteLevel, minReadLevel)
        {
            this.value = value;
            settings.Set("index", index);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F32Byte()
        {
        }

        /// <summary>
        /// Parses the text as a number 0..255 and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number 0..255.</exception>
        public override void write(string s)
        {
            byte b;

            if (!byte.TryParse(s, out b))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximum", "Maximum") + ": 255");
            }
            write(b);
        }

        /// <summary>
        /// Writes the byte with F33 and reads it back.
        /// </summary>
        public override void write(byte b)
        {
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            dev.GarvizaCom.F33(dev.Address, settings.GetByte("index", 0x00), b);

            //Prüfen:
            read();
            if (value != b)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            value = dev.GarvizaCom.F32(dev.Address, settings.GetByte("index", 0x00));
        }

        public override byte ToByte()
        {
            return value;
        }

        public override double ToDouble()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
