/*
 * Models one 4-bit half of a byte in an F100 block, chosen by index, para and highNibble, as a
 * number from 0 to 15. The constructor receives only that byte and keeps the selected half. read
 * refetches the block and extracts the same half, and write(byte) replaces just that half before
 * sending the whole block back through F101 and, in most cases, reading again to confirm.
 */
using System;
using Garviza.Util;

namespace Garviza.Device
{
    /**
     * F100Nibble Variable
     *
     * Datatype Byte
     */
    public class F100Nibble : TVar
    {
        protected byte value;

        public byte Value { get => value; set => this.value = value; }

        public F100Nibble(GarvizaDevice dev, byte value, byte index, Int32 para, bool highNibble, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, highNibble, "", minWriteLevel, minReadLevel)
        {
        }

        /**
         * F Cmmd 100
         *
         * @param value byte der f100-antwort
         * @param int index der F100-Antwort
         * @param int para des zu schreibenden parameters
         * @param bool highNibble soll das höherwertigere nibble(4 bit) geschrieben werden (true) oder das Niedrigwertigere (false)
         */
        public F100Nibble(GarvizaDevice dev, byte value, byte index, Int32 para, bool highNibble, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            // For 0xAB, the high nibble gives (0xAB & 0xF0) >> 4 = 10 and the low nibble gives
            // 0xAB & 0x0F = 11.
            if (highNibble)
            {
                value = (byte)(value & 0xF0);
                this.value = (byte)(value >> 4);
            }
            else
            {
                this.value = (byte)(value & 0x0F);
            }

            settings.Set("index", index);
            settings.Set("para", para);
            settings.Set("highNibble", highNibble);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F100Nibble()
        {
        }

        public override void write(string s)
        {
            byte b;

            if (byte.TryParse(s, out b))
            {
                write(b);
            }
        }

        public override void write(byte b)
        {
            byte[] store;

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            // A value above 15 would spill into the other nibble once shifted, so it is rejected
            // before any device traffic.
            if (b > 0x0F)
            {
                throw new Communication.InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert"));
            }
            //aktuelle Einstellungen in einem Byte-Array holen
            store = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));

            //Nur einen 4bit Wert schreiben:
            byte tmp;
            tmp = b;
            // Example: stored byte 0x3C and 5 written to the high nibble give 0x3C & 0x0F = 0x0C,
            // then 0x0C | 0x50 = 0x5C, so the low nibble 0xC is kept.
            if (settings.GetBool("highNibble", false))    //soll das obere oder untere nibble geändert werden?
            {
                b = (byte)(b << 4);
                store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] & (0x0F));
            }
            else
            {
                store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] & (0xF0));
            }
            //value rein
            store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] | b);

            //Byte-Array zurückschreiben
            dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);

            //merken
            value = tmp;

            //Prüfen:

            Byte index;
            // Verification is skipped only for para 1 at index 0 on a device whose exact runtime
            // type is TS30_X2, because GetType().Equals does not match subclasses; value then
            // keeps the written number without a read back.
            int para;
            para = settings.GetInt("para", 0x00);
            index = Settings.GetByte("index", 1);

            //nicht prüfen, wenn TS30
            if (!(para == 1 && index == 0x00 && dev.GetType().Equals(typeof(TS30_X2))))
            {
                read();
                if (value != tmp)
                {
                    throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
                }
            }
        }

        public override void read()
        {
            byte b;

            // para must index the returned block, and the half extracted here is the same one
            // write replaces.
            b = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00))[settings.GetInt("para", 0x00)];

            //Nur die für den Parameter gewünschte Nibble zurückgeben
            if (settings.GetBool("highNibble", false))
            {
                b = (byte)(b & (0xF0));
                value = (byte)(b >> 4);
            }
            else
            {
                value = (byte)(b & 0x0F);
            }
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
