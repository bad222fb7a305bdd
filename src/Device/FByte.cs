using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// One byte of a device block: of an F100 block (5 bytes, written with F101), or of an F106
    /// block (4 bytes, written with F107) when built with the function number 106.
    /// </summary>
    public class FByte : TVar
    {
        protected byte value;

        public byte Value { get => value; set => this.value = value; }

        /// <summary>
        /// One byte of an F100 block.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="value">The block as F100 gave it.</param>
        /// <param name="index">The index of the block.</param>
        /// <param name="para">The position of the byte in the block.</param>
        public FByte(GarvizaDevice dev, byte[] value, byte index, Int32 para, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this((byte)100, dev, value, index, para, "", minWriteLevel, minReadLevel)
        {
        }

        /// <summary>
        /// One byte of an F100 block, with a description.
        /// </summary>
        public FByte(GarvizaDevice dev, byte[] value, byte index, Int32 para, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this((byte)100, dev, value, index, para, description, minWriteLevel, minReadLevel)
        {
        }

        /// <summary>
        /// One byte of a block of the given read function: 106 (0x6A) for F106/F107, else
        /// F100/F101.
        /// </summary>
        /// <param name="function">The number of the read function, 100 or 106.</param>
        /// <param name="dev">The device.</param>
        /// <param name="value">The block as the read function gave it.</param>
        /// <param name="index">The index of the block.</param>
        /// <param name="para">The position of the byte in the block.</param>
        public FByte(byte function, GarvizaDevice dev, byte[] value, byte index, Int32 para, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(function, dev, value, index, para, "", minWriteLevel, minReadLevel)
        {
        }

        private FByte(byte function, GarvizaDevice dev, byte[] value, byte index, Int32 para, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            this.value = value[para];

            settings.Set("function", function);
            settings.Set("index", index);
            settings.Set("para", para);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public FByte()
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
        /// Reads the block, changes the byte, writes the whole block back and reads it back.
        /// </summary>
        public override void write(byte b)
        {
            byte[] store;

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            //aktuelle Einstellungen holen, Byte ersetzen, zurückschreiben
            store = readBlock();
            store[settings.GetInt("para", 0x00)] = b;
            writeBlock(store);

            //Prüfen:
            read();
            if (value != b)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            value = readBlock()[settings.GetInt("para", 0x00)];
        }

        /// <summary>
        /// Reads the block with F106 or F100.
        /// </summary>
        private byte[] readBlock()
        {
            if (settings.GetByte("function", 100) == 106)
            {
                return dev.GarvizaCom.F106(dev.Address, settings.GetByte("index", 0x00));
            }
            return dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));
        }

        /// <summary>
        /// Writes the block with F107 or F101.
        /// </summary>
        private void writeBlock(byte[] store)
        {
            if (settings.GetByte("function", 100) == 106)
            {
                dev.GarvizaCom.F107(dev.Address, settings.GetByte("index", 0x00), store);
            }
            else
            {
                dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);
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
