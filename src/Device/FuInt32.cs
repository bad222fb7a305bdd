using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// An unsigned 32-bit number over four bytes of a device block: of an F106 block (written
    /// with F107) when built with the function number 106, else of an F100 block (F101).
    /// </summary>
    /// <remarks>
    /// p0..p3 are the positions of byte 0 (lowest, 2^0) to byte 3 (highest) of the value, as in
    /// FuInt16. The caller passes (0, 1, 2, 3), so the number is stored low byte first.
    /// </remarks>
    public class FuInt32 : TVar
    {
        protected UInt32 value;

        public UInt32 Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable from the block the read function gave.
        /// </summary>
        /// <param name="function">The number of the read function, 106 or 100.</param>
        /// <param name="dev">The device.</param>
        /// <param name="value">The block as the read function gave it.</param>
        /// <param name="index">The index of the block.</param>
        /// <param name="p0">The position of the lowest byte in the block.</param>
        /// <param name="p1">The position of byte 1.</param>
        /// <param name="p2">The position of byte 2.</param>
        /// <param name="p3">The position of the highest byte.</param>
        public FuInt32(byte function, GarvizaDevice dev, byte[] value, byte index, Int32 p0, Int32 p1, Int32 p2, Int32 p3, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, minWriteLevel, minReadLevel)
        {
            settings.Set("function", function);
            settings.Set("index", index);
            settings.Set("p0", p0);
            settings.Set("p1", p1);
            settings.Set("p2", p2);
            settings.Set("p3", p3);

            this.value = fromBlock(value);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public FuInt32()
        {
        }

        /// <summary>
        /// Parses the text as a number 0..4294967295 and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number in that range.</exception>
        public override void write(string s)
        {
            UInt32 i;

            if (!UInt32.TryParse(s, out i))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximum", "Maximum") + ": " + UInt32.MaxValue.ToString());
            }
            write(i);
        }

        /// <summary>
        /// Reads the block, puts the four bytes in, writes the block back and reads it back.
        /// </summary>
        public override void write(UInt32 i)
        {
            byte[] store;

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            store = readBlock();
            for (int n = 0; n < 4; n++)
            {
                store[settings.GetInt("p" + n, n)] = (byte)(i >> (8 * n));
            }
            if (settings.GetByte("function", 100) == 106)
            {
                dev.GarvizaCom.F107(dev.Address, settings.GetByte("index", 0x00), store);
            }
            else
            {
                dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);
            }

            //Prüfen:
            read();
            if (value != i)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            value = fromBlock(readBlock());
        }

        private byte[] readBlock()
        {
            if (settings.GetByte("function", 100) == 106)
            {
                return dev.GarvizaCom.F106(dev.Address, settings.GetByte("index", 0x00));
            }
            return dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));
        }

        private UInt32 fromBlock(byte[] block)
        {
            UInt32 v = 0;

            for (int n = 0; n < 4; n++)
            {
                v |= (UInt32)block[settings.GetInt("p" + n, n)] << (8 * n);
            }
            return v;
        }

        public override long ToLong()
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
