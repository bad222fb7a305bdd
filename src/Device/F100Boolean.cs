/*
 * Models one bit inside a byte of the block the device returns for an F100 request, chosen by
 * index, byte position para and bit position bit. The constructor takes the starting bit from a
 * block the caller already read, and read refetches the block and extracts the same bit.
 * write(bool) fetches the block, clears the bit and sets it if needed, sends the whole block back
 * through F101, then reads again to confirm. Every later call depends on the settings stored in
 * the constructor, and the field keeps the raw device bit while the To* methods apply the optional
 * inversion.
 */
using System;
using System.Collections;
using Garviza.Util;

namespace Garviza.Device
{

    /**
     * F100-bool-variable
     *
     * Datatype Bool
     */
    public class F100Boolean : TVar
    {
        /// <summary>
        /// Raw bit as the device holds it, before inversion; read and write(bool) overwrite it.
        /// </summary>
        protected bool value;

        public bool Value { get => value; set => this.value = value; }

        public F100Boolean(GarvizaDevice dev, byte[] value, byte index, Int32 para, Int32 bit, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, bit, false, "", minWriteLevel, minReadLevel)
        {
        }

        public F100Boolean(GarvizaDevice dev, byte[] value, byte index, Int32 para, Int32 bit, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, bit, false, description, minWriteLevel, minReadLevel)
        {
        }

        public F100Boolean(GarvizaDevice dev, byte[] value, byte index, Int32 para, Int32 bit, bool invert, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, bit, invert, "", minWriteLevel, minReadLevel)
        {
        }

        /**
         * F Cmmd 100
         *
         * @param value byte-array der f100-antwort
         * @param int index der F100-Antwort
         * @param int para des zu schreibenden parameters
         * @param int bit des entsprechenden bits
         * @param bool invert soll die 1 als logische null und die 0 als logische
         * 1 ausgegeben werden?
         */
        public F100Boolean(GarvizaDevice dev, byte[] value, byte index, Int32 para, Int32 bit, bool invert, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            BitArray bits;

            // Only the byte at para is wrapped, so para must be a valid index into the block and
            // bit must be 0 to 7, or BitArray indexing throws; bit 0 is the least significant bit.
            bits = new BitArray(new byte[] { value[para] });
            this.value = bits[bit];

            settings.Set("invert", invert);
            settings.Set("index", index);
            settings.Set("para", para);
            settings.Set("bit", bit);

            // For bit 3, set is 2^3 = 8 (0x08) and mask is 255 - 8 = 247 (0xF7), so write clears
            // the bit with AND mask and sets it with OR set without touching the other seven bits.
            settings.Set("mask", (byte)(255f - Math.Pow(2, bit)));
            settings.Set("set", (byte)Math.Pow(2, bit));
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F100Boolean()
        {
        }

        public override void write(string s)
        {
            Boolean b;

            // Text that Boolean.TryParse rejects, such as "1" or "yes", is dropped without a write
            // or an error.
            if (Boolean.TryParse(s, out b))
            {
                write(b);
            }
        }

        public override void write(byte b)
        {
            if (b > 0)
            {
                write(true);
            }
            else
            {
                write(false);
            }
        }

        public override void write(double b)
        {
            // Any value other than 0, NaN included, counts as true.
            if (b == 0)
            {
                write(false);
            }
            else
            {
                write(true);
            }
        }

        public override void write(bool b)
        {
            byte[] store;

            //Invertieren?
            b = b ^ settings.GetBool("invert", false);

            // Inversion has already been applied, so b is now the raw bit for the device; with
            // invert set, write(true) clears the bit.
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            //aktuelle Einstellungen in einem Byte-Array holen
            store = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));

            // The whole block is written back, so the other bytes keep what the device just
            // returned and only this byte's bit changes.
            store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] & settings.GetByte("mask", 0x00));
            if (b)
            {
                store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] | settings.GetByte("set", 0x00));
            }

            //Byte-Array zurückschreiben
            dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);

            //merken
            value = b;

            //Prüfen:
            read();
            // read() has replaced value with the bit the device now reports; on a mismatch the
            // device did not take the change, and value keeps the device's bit.
            if (value != b)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            byte[] b;

            b = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));
            value = new BitArray(new byte[] { b[settings.GetInt("para", 0x00)] })[settings.GetInt("bit", 0x00)];
        }

        public override byte ToByte()
        {
            // == binds tighter than ^, so this is value XOR invert, the same result as ToBoolean
            // mapped to 1 or 0.
            return (value ^ settings.GetBool("invert", false) == true) ? (byte)1 : (byte)0;
        }

        public override bool ToBoolean()
        {
            return value ^ settings.GetBool("invert", false);
        }

        public override double ToDouble()
        {
            return ((value ^ settings.GetBool("invert", false)) ? 1 : 0);
        }

        public override string ToString()
        {
            return (value ^ settings.GetBool("invert", false) == true) ? "true" : "false";
        }
    }


}
