using System;
using System.Text;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// A text over Modbus holding registers, read with F3_MODBUS and written with F16_MODBUS.
    /// Each register holds two ASCII characters, the first in the high byte; the text ends at the
    /// first 0 byte, and a shorter text is filled up with 0 bytes.
    /// </summary>
    public class F_MODBUS_String : TVar
    {
        protected string value = "";

        public string Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable and reads it; a failed read leaves the value empty.
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The first register</param>
        /// <param name="number_of_registers">Number of Modbus registers (two characters each)</param>
        public F_MODBUS_String(GarvizaDevice dev, UInt16 start_address, UInt16 number_of_registers, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, "F3_MODBUS(Addr=" + String.Format("0x{0:X}", start_address) + " CntReg=" + number_of_registers.ToString() + ")", minWriteLevel, minReadLevel)
        {
            this.settings.Set("start_address", start_address);
            this.settings.Set("number_of_registers", number_of_registers);
            // Like the other Modbus variables, a failed read during construction is ignored.
            try
            {
                this.read();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F_MODBUS_String()
            : base()
        {
        }

        /// <summary>
        /// Writes the text with F16_MODBUS. Like the other Modbus variables, there is no
        /// read-back; the value is kept once the device answered.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is too long or holds a character that is not printable ASCII.</exception>
        public override void write(String s)
        {
            byte[] data;
            UInt16 count = Settings.GetUShort("number_of_registers", 1);

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            if (s.Length > 2 * count)
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ". " + tr.translate("maximumLength", "Maximale Länge") + ": " + (2 * count).ToString());
            }
            foreach (char c in s)
            {
                if (c < 0x20 || c > 0x7E)
                {
                    throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": '" + c + "'");
                }
            }

            // The rest of the array stays 0.
            data = new byte[2 * count];
            Encoding.ASCII.GetBytes(s, 0, s.Length, data, 0);

            dev.GarvizaCom.F16_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), count, data);

            this.value = s;
        }

        public override void read()
        {
            byte[] b;
            int length;

            b = dev.GarvizaCom.F3_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), Settings.GetUShort("number_of_registers", 1));

            // b[0] address, b[1] function, b[2] byte count, then the registers. 131 (0x83) is the
            // Modbus exception answer to function 3; the value then reads as empty.
            if (b[1] == 131)
            {
                this.value = "";
            }
            else
            {
                length = 0;
                while (3 + length < b.Length && b[3 + length] != 0)
                {
                    length++;
                }
                this.value = Encoding.ASCII.GetString(b, 3, length);
            }
        }

        public override String ToString()
        {
            return this.value;
        }
    }
}
