/*
 * Models one bit of the single byte the device returns for an F32 request at a given index. It
 * works like the F100 bit variable but has no byte position: write(bool) reads the byte with F32,
 * clears the bit with the stored mask, sets it if needed, writes the byte back with F33 and reads
 * again to confirm. The field holds the raw device bit, and the To* methods apply the optional
 * inversion.
 */
using System;
using System.Collections;
using Garviza.Util;

namespace Garviza.Device
{
    /**
     * F32-bool-variable
     *
     * Datatype Bool
     */
    public class F32Boolean : TVar
    {
        /// <summary>
        /// Raw device bit before inversion; read and write(bool) replace it.
        /// </summary>
        protected bool value;

        public bool Value { get => value; set => this.value = value; }

        public F32Boolean(GarvizaDevice dev, byte value, byte index, Int32 bit, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, bit, false, "", minWriteLevel, minReadLevel)
        {
        }

        public F32Boolean(GarvizaDevice dev, byte value, byte index, Int32 bit, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, bit, false, description, minWriteLevel, minReadLevel)
        {
        }

        public F32Boolean(GarvizaDevice dev, byte value, byte index, Int32 bit, bool invert, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, bit, invert, "", minWriteLevel, minReadLevel)
        {
        }

        /**
         * F Cmmd 32
         *
         * @param value byte der f32-antwort
         * @param int index der F32-Antwort
         * @param int bit des zu lesenden bits
         * @param bool invert soll die 1 als logische null und die 0 als logische 1 ausgegeben werden?
         */
        public F32Boolean(GarvizaDevice dev, byte value, byte index, Int32 bit, bool invert, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            BitArray b;

            b = new BitArray(new byte[] { value });
            // bit must be 0 to 7 because a one-byte BitArray has eight entries, with bit 0 the
            // least significant bit.
            this.value = b[bit];

            settings.Set("invert", invert);
            settings.Set("index", index);
            settings.Set("bit", bit);

            // For bit 5, set is 32 (0x20) and mask is 255 - 32 = 223 (0xDF).
            settings.Set("mask", (byte)(255f - Math.Pow(2, bit)));
            settings.Set("set", (byte)Math.Pow(2, bit));
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F32Boolean()
        {
        }

        public override void write(string s)
        {
            Boolean b;

            // Text that Boolean.TryParse rejects is ignored without a write or an error.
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
            // Any nonzero value, NaN included, is written as true.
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
            byte store;

            //Invertieren?
            b = b ^ settings.GetBool("invert", false);

            // b is already inverted here, so with invert set, write(true) clears the device bit.
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            //aktuelle Einstellung lesen
            store = dev.GarvizaCom.F32(dev.Address, settings.GetByte("index", 0x00));

            //bit löschen
            store = (byte)(store & settings.GetByte("mask", 0x00));

            //bit setzen
            if (b)
            {
                // Example: byte 0x9F, bit 5, b true: 0x9F & 0xDF = 0x9F, then 0x9F | 0x20 = 0xBF.
                store = (byte)(store | settings.GetByte("set", 0x00));
            }

            //zurückschreiben
            dev.GarvizaCom.F33(dev.Address, settings.GetByte("index", 0x00), store);

            //merken
            value = b;

            //Prüfen:
            read();
            // read() has put the device's current bit into value; if it differs, the write did not
            // take effect and value keeps what the device reports.
            if (value != b)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            byte b;

            b = dev.GarvizaCom.F32(dev.Address, settings.GetByte("index", 0x00));
            value = new BitArray(new byte[] { b })[settings.GetInt("bit", 0x00)];
        }

        public override byte ToByte()
        {
            return (value ^ settings.GetBool("invert", false) == true) ? (byte)1 : (byte)0;
        }

        public override bool ToBoolean()
        {
            // true when the raw bit differs from the invert flag, meaning raw 1 without inversion
            // or raw 0 with inversion.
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
