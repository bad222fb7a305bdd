using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// One 4-bit half of a byte read with F32 and written with F33, like F100Nibble.
    /// </summary>
    public class F32Nibble : TVar
    {
        protected byte value;

        public byte Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable from the byte F32 gave.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="value">The byte as F32 gave it.</param>
        /// <param name="index">The F32/F33 index.</param>
        /// <param name="highNibble">true for the upper 4 bits, false for the lower 4 bits.</param>
        /// <param name="description">The description.</param>
        public F32Nibble(GarvizaDevice dev, byte value, byte index, bool highNibble, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            settings.Set("index", index);
            settings.Set("highNibble", highNibble);

            this.value = fromByte(value);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F32Nibble()
        {
        }

        /// <summary>
        /// Parses the text as a number 0..15 and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number 0..255; write(byte) rejects 16..255.</exception>
        public override void write(string s)
        {
            byte b;

            if (!byte.TryParse(s, out b))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximum", "Maximum") + ": 15");
            }
            write(b);
        }

        /// <summary>
        /// Replaces the nibble in the byte read just before, writes the byte with F33 and reads it
        /// back.
        /// </summary>
        public override void write(byte b)
        {
            byte store;

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            // Only 0..15 fits into a nibble.
            if (b > 0x0F)
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximum", "Maximum") + ": 15");
            }

            store = dev.GarvizaCom.F32(dev.Address, settings.GetByte("index", 0x00));
            if (settings.GetBool("highNibble", false))
            {
                store = (byte)((store & 0x0F) | (b << 4));
            }
            else
            {
                store = (byte)((store & 0xF0) | b);
            }
            dev.GarvizaCom.F33(dev.Address, settings.GetByte("index", 0x00), store);

            //Prüfen:
            read();
            if (value != b)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            value = fromByte(dev.GarvizaCom.F32(dev.Address, settings.GetByte("index", 0x00)));
        }

        private byte fromByte(byte b)
        {
            return settings.GetBool("highNibble", false) ? (byte)(b >> 4) : (byte)(b & 0x0F);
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
