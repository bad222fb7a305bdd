using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// A float over two Modbus holding registers, read with F3_MODBUS and written with
    /// F16_MODBUS. The float is sent as Modbus sends numbers: high register first, high byte
    /// first in each register (the 4 bytes most significant first, as F30/F31 send floats).
    /// </summary>
    public class F_MODBUS_Double : TVar
    {
        /// <summary>
        /// The float, rounded to 7 decimals as F30 gives coefficients.
        /// </summary>
        protected double value;

        public double Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable and reads it; a failed read leaves the value 0.
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The first register</param>
        /// <param name="number_of_registers">Number of Modbus registers (2 for a float)</param>
        public F_MODBUS_Double(GarvizaDevice dev, UInt16 start_address, UInt16 number_of_registers, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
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
        public F_MODBUS_Double()
            : base()
        {
        }

        /// <summary>
        /// Parses the text as a number and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number.</exception>
        public override void write(String s)
        {
            double d;

            if (!double.TryParse(s, out d))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": " + s);
            }
            this.write(d);
        }

        /// <summary>
        /// Writes the float with F16_MODBUS. Like the other Modbus variables, there is no
        /// read-back; the value is kept once the device answered.
        /// </summary>
        public override void write(double d)
        {
            byte[] data;
            byte[] f;
            UInt16 count = Settings.GetUShort("number_of_registers", 2);

            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            if (double.IsNaN(d) || float.IsInfinity((float)d))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": " + d.ToString());
            }

            // Most significant byte first.
            f = BitConverter.GetBytes((float)d);
            Array.Reverse(f);
            data = new byte[2 * count];
            Array.Copy(f, data, Math.Min(4, data.Length));

            dev.GarvizaCom.F16_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), count, data);

            this.value = Math.Round((double)(float)d, 7);
        }

        public override void read()
        {
            byte[] b;
            byte[] f;

            b = dev.GarvizaCom.F3_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), Settings.GetUShort("number_of_registers", 2));

            // b[0] address, b[1] function, b[2] byte count, then the registers. 131 (0x83) is the
            // Modbus exception answer to function 3; the value then reads as 0.
            if (b[1] == 131)
            {
                this.value = 0;
            }
            else
            {
                f = new byte[] { b[6], b[5], b[4], b[3] };
                this.value = Math.Round(BitConverter.ToSingle(f, 0), 7);
            }
        }

        public override double ToDouble()
        {
            return this.value;
        }

        public override String ToString()
        {
            return this.value.ToString();
        }
    }
}
