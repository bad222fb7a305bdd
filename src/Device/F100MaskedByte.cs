using System;
using System.Collections;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// A bit field inside one byte of an F100 block, chosen by a mask. The value is kept shifted
    /// down to bit 0.
    /// </summary>
    public class F100MaskedByte : TVar
    {
        protected byte value;

        public byte Value { get => value; set => this.value = value; }

        /**
        * F Cmmd 100
        *
        * @param value byte-array der f100-antwort
        * @param int index der F100-Antwort
        * @param int para des zu schreibenden parameters
        * @param byte mask einstellbarer maske
        */
        public F100MaskedByte(GarvizaDevice dev, byte[] value, byte index, Int32 para, byte mask, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, mask, (byte)255, "", minWriteLevel, minReadLevel)
        {
        }

        /**
        * F Cmmd 100
        *
        * @param value byte der f100-antwort
        * @param int index der F100-Antwort
        * @param int para des zu schreibenden parameters
        * @param byte mask einstellbarer maske
        * @param byte maximum wert
        */
        public F100MaskedByte(GarvizaDevice dev, byte[] value, byte index, Int32 para, byte mask, byte maxValue, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, mask, maxValue, "", minWriteLevel, minReadLevel)
        {
        }

        /**
        * F Cmmd 100
        *
        * @param value byte der f100-antwort
        * @param int index der F100-Antwort
        * @param int para des zu schreibenden parameters
        * @param byte mask einstellbarer maske
        */
        public F100MaskedByte(GarvizaDevice dev, byte[] value, byte index, Int32 para, byte mask, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, value, index, para, mask, (byte)255, description, minWriteLevel, minReadLevel)
        {
        }

        /**
        * F Cmmd 100
        *
        * @param value byte der f100-antwort
        * @param int index der F100-Antwort
        * @param int para des zu schreibenden parameters
        * @param byte mask einstellbarer maske
        * @param byte maximum wert
        */
        public F100MaskedByte(GarvizaDevice dev, byte[] value, byte index, Int32 para, byte mask, byte maxValue, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            byte[] structurePos = new byte[3];

            // Only the masked bits of byte para are kept. para must be a valid index into the
            // given block.
            this.value = (byte)(value[para] & mask);

            settings.Set("index", index);
            settings.Set("para", para);
            settings.Set("maxValue", maxValue);
            settings.Set("mask", mask);

            structurePos[0] = 0;
            structurePos[1] = 0;
            structurePos[2] = 0;
            // BitArray enumerates from the least significant bit. structure0 counts clear bits
            // below the first set bit, structure1 counts set bits, and structure2 counts clear
            // bits above them. For mask 0x38 the result is 3, 3 and 2.
            foreach (bool maskEntry in new BitArray(new byte[] { mask }))
            {
                if (maskEntry)
                {
                    structurePos[1]++;
                }
                else if (structurePos[1] > 0)
                {
                    structurePos[2]++;
                }
                else
                {
                    structurePos[0]++;
                }
            }
            settings.Set("structure0", structurePos[0]);
            settings.Set("structure1", structurePos[1]);
            settings.Set("structure2", structurePos[2]);

            //den Wert ausmaskieren und schieben
            this.value = (byte)((this.value & mask) >> structurePos[0]);

            //Wert überprüfen
            if (Math.Pow(2, structurePos[1]) - 1 < maxValue)
            {
                maxValue = (byte)(Math.Pow(2, structurePos[1]) - 1);
                settings.Set("maxValue", maxValue);
            }
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F100MaskedByte()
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

        /// <summary>
        /// Writes the value into the masked field of byte para. All other bits and bytes come from
        /// a fresh read and are kept.
        /// </summary>
        public override void write(byte b)
        {
            byte[] store;
            byte temp;

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            // The range check runs before the device is read, so an out-of-range value sends
            // nothing.
            if (b > settings.GetByte("maxValue", 0xFF))
            {
                throw new Communication.InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximum", "Maximum") + ": " + settings.GetByte("maxValue", 0xFF));
            }

            //merken
            temp = b;

            //aktuelle Einstellungen in einem Byte-Array holen
            store = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));

            //Wert an den Anfang der Maske schieben
            b = (byte)(b << (byte)settings.Get("structure0", 0x00));

            //maske löschen
            store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] & (settings.GetByte("mask", 0x00) ^ 0xFF));

            //wert rein
            store[settings.GetInt("para", 0x00)] = (byte)(store[settings.GetInt("para", 0x00)] | b);

            //Byte-Array zurückschreiben
            dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);

            //merken
            value = temp;

            //Prüfen:
            read();
            if (value != temp)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            byte masked;
            byte shift;

            masked = (byte)(dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00))[settings.GetInt("para", 0x00)] & settings.GetByte("mask", 0x00));
            shift = settings.GetByte("structure0", 0x00);
            value = (byte)(masked >> shift);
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

        //byten umdrehen
        private byte Reverse(byte inByte)
        {
            byte result = 0;
            byte tmp = 0;

            tmp = 0x80;
            while (Convert.ToInt32(tmp) > 0)
            {
                result >>= 1;
                if ((byte)(inByte & tmp) != 0)
                {
                    result |= 0x80;
                }
                tmp >>= 1;
            }
            return result;
        }
    }
}
