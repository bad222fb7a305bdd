using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// An unsigned 16-bit number over two bytes of an F100 block, written with F101.
    /// </summary>
    /// <remarks>
    /// p0 is the position of the low byte and p1 that of the high byte: the numbers name the
    /// byte of the value (byte 0 = 2^0). The callers pass (0, 1), so the number is stored low
    /// byte first, the order the protocol gives for the device memory (F64/F65: LSB...MSB).
    /// </remarks>
    public class FuInt16 : TVar
    {
        protected UInt16 value;

        public UInt16 Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable from the block F100 gave.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="value">The block as F100 gave it.</param>
        /// <param name="index">The index of the block.</param>
        /// <param name="p0">The position of the low byte in the block.</param>
        /// <param name="p1">The position of the high byte in the block.</param>
        public FuInt16(GarvizaDevice dev, byte[] value, byte index, Int32 p0, Int32 p1, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, minWriteLevel, minReadLevel)
        {
            settings.Set("index", index);
            settings.Set("p0", p0);
            settings.Set("p1", p1);

            this.value = fromBlock(value);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public FuInt16()
        {
        }

        /// <summary>
        /// Parses the text as a number 0..65535 and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number 0..65535.</exception>
        public override void write(string s)
        {
            UInt16 w;

            if (!UInt16.TryParse(s, out w))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximum", "Maximum") + ": " + UInt16.MaxValue.ToString());
            }
            write(w);
        }

        /// <summary>
        /// Reads the block, puts the two bytes in, writes the block back and reads it back.
        /// </summary>
        public override void write(UInt16 w)
        {
            byte[] store;

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            store = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));
            store[settings.GetInt("p0", 0)] = (byte)(w & 0xFF);
            store[settings.GetInt("p1", 1)] = (byte)(w >> 8);
            dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);

            //Prüfen:
            read();
            if (value != w)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            value = fromBlock(dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00)));
        }

        private UInt16 fromBlock(byte[] block)
        {
            return (UInt16)(block[settings.GetInt("p0", 0)] | (block[settings.GetInt("p1", 1)] << 8));
        }

        public override UInt16 ToUInt16()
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
