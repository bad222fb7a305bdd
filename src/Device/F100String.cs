using System;
using System.Collections.Generic;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// A short text (a unit name) in some bytes of an F100 block, written with F101. One byte is
    /// one character (the character code, 0..255; '°' is 0xB0). Unused places hold the fill byte
    /// or 0.
    /// </summary>
    public class F100String : TVar
    {
        protected string value = "";

        public string Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable from the block F100 gave.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="value">The block as F100 gave it.</param>
        /// <param name="index">The index of the block.</param>
        /// <param name="offset">The position of the first character in the block.</param>
        /// <param name="length">The number of characters.</param>
        /// <param name="fill">The byte in the unused places.</param>
        /// <param name="allowedChars">The characters the device can show.</param>
        public F100String(GarvizaDevice dev, byte[] value, byte index, Int32 offset, Int32 length, byte fill, List<char> allowedChars, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, minWriteLevel, minReadLevel)
        {
            settings.Set("index", index);
            settings.Set("offset", offset);
            settings.Set("length", length);
            settings.Set("fill", fill);
            settings.Set("allowedChars", new string(allowedChars.ToArray()));

            this.value = fromBlock(value);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F100String()
        {
        }

        /// <summary>
        /// Writes the text: the block is read, the characters put in, the places after the text
        /// filled with the fill byte, the block written back and read back.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is too long or holds a character that is not allowed.</exception>
        public override void write(string s)
        {
            byte[] store;
            int offset = settings.GetInt("offset", 0);
            int length = settings.GetInt("length", 0);
            string allowed = settings.GetStr("allowedChars", "");

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            if (s.Length > length)
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximumLength", "Maximale Länge") + ": " + length.ToString());
            }
            foreach (char c in s)
            {
                if (allowed.IndexOf(c) < 0)
                {
                    throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("allowedCharacters", "Erlaubte Zeichen") + ": " + allowed);
                }
            }

            store = dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00));
            for (int i = 0; i < length; i++)
            {
                store[offset + i] = i < s.Length ? (byte)s[i] : settings.GetByte("fill", 0xFF);
            }
            dev.GarvizaCom.F101(dev.Address, settings.GetByte("index", 0x00), store);

            //Prüfen: fill characters at the end come back as part of the filling
            read();
            if (value != s.TrimEnd((char)settings.GetByte("fill", 0xFF)))
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        public override void read()
        {
            value = fromBlock(dev.GarvizaCom.F100(dev.Address, settings.GetByte("index", 0x00)));
        }

        /// <summary>
        /// The characters of the block, without the fill bytes at the end; a 0 byte is an unused place
        /// (an XML file, such as the header of a saved measurement, cannot carry it).
        /// </summary>
        private string fromBlock(byte[] block)
        {
            int offset = settings.GetInt("offset", 0);
            int length = settings.GetInt("length", 0);
            byte fill = settings.GetByte("fill", 0xFF);

            while (length > 0 && (block[offset + length - 1] == fill || block[offset + length - 1] == 0))
            {
                length--;
            }
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = (char)block[offset + i];
            }
            return new string(chars).Replace("\0", "");
        }

        public override string ToString()
        {
            return value;
        }
    }
}
