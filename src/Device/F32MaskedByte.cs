using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// The bits of a mask inside a byte read with F32 and written with F33, like F100MaskedByte.
    /// The value is kept shifted down by the clear bits below the mask.
    /// </summary>
    /// <remarks>
    /// The mask need not be one run of bits (SDI-12 uses 0x99): a value is valid when, shifted
    /// back, it has no bit outside the mask. For mask 0x03 that is 0..3, for 0x99 e.g. 0x99.
    /// </remarks>
    public class F32MaskedByte : TVar
    {
        protected byte value;

        public byte Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable from the byte F32 gave.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="value">The byte as F32 gave it.</param>
        /// <param name="index">The F32/F33 index.</param>
        /// <param name="mask">The bits that belong to the variable.</param>
        /// <param name="description">The description.</param>
        public F32MaskedByte(GarvizaDevice dev, byte value, byte index, byte mask, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            byte shift = 0;

            // The clear bits below the lowest bit of the mask: for 0x0C this is 2.
            while (shift < 8 && (mask & (1 << shift)) == 0)
            {
                shift++;
            }

            settings.Set("index", index);
            settings.Set("mask", mask);
            settings.Set("shift", shift);

            this.value = fromByte(value);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F32MaskedByte()
        {
        }

        /// <summary>
        /// Parses the text as a number and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number 0..255; write(byte) rejects values outside the mask.</exception>
        public override void write(string s)
        {
            byte b;

            if (!byte.TryParse(s, out b))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": " + s);
            }
            write(b);
        }

        /// <summary>
        /// Puts the value into the masked bits of the byte read just before, writes the byte with
        /// F33 and reads it back.
        /// </summary>
        public override void write(byte b)
        {
            byte store;
            byte mask = settings.GetByte("mask", 0xFF);
            int shifted = b << settings.GetByte("shift", 0);

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            if ((shifted & ~mask) != 0)
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": " + b.ToString());
            }

            store = dev.GarvizaCom.F32(dev.Address, settings.GetByte("index", 0x00));
            store = (byte)((store & ~mask) | shifted);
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
            return (byte)((b & settings.GetByte("mask", 0xFF)) >> settings.GetByte("shift", 0));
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
