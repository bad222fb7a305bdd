using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// A float coefficient of the device, read with F30 and written with F31. The value is read
    /// from the device when the variable is built.
    /// </summary>
    public class F30Double : TVar
    {
        /// <summary>
        /// The coefficient as F30 gives it (a float, rounded to 7 decimals).
        /// </summary>
        protected double value;

        /// <summary>
        /// Gets or sets the value last read or written.
        /// </summary>
        public double Value { get => value; set => this.value = value; }

        /// <summary>
        /// Builds the variable and reads the coefficient with F30.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="coeffNo">The number of the coefficient (F30/F31 index).</param>
        /// <param name="minWriteLevel">The minimum write level.</param>
        /// <param name="minReadLevel">The minimum read level.</param>
        public F30Double(GarvizaDevice dev, byte coeffNo, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, minWriteLevel, minReadLevel)
        {
            settings.Set("coeffNo", coeffNo);
            read();
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F30Double()
        {
        }

        /// <summary>
        /// Parses the text as a number and writes it.
        /// </summary>
        /// <exception cref="InvalidValueException">The text is no number.</exception>
        public override void write(string s)
        {
            double d;

            if (!double.TryParse(s, out d))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": " + s);
            }
            write(d);
        }

        /// <summary>
        /// Writes the coefficient with F31 and reads it back with F30.
        /// </summary>
        /// <exception cref="ValueNotWritableException">The access level is too low, or the device kept another value.</exception>
        /// <exception cref="InvalidValueException">The value does not fit into a float.</exception>
        public override void write(double d)
        {
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            checkFloat(d);

            dev.GarvizaCom.F31(dev.Address, settings.GetByte("coeffNo", 0x00), (float)d);

            //Prüfen: F30 gives the float rounded to 7 decimals
            read();
            if (value != Math.Round((double)(float)d, 7))
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
        }

        /// <summary>
        /// Throws InvalidValueException when the number cannot be sent as a float.
        /// </summary>
        protected void checkFloat(double d)
        {
            if (double.IsNaN(d) || float.IsInfinity((float)d))
            {
                throw new InvalidValueException(tr.translate("invalidValue", "Ungültiger Wert") + ": " + d.ToString());
            }
        }

        /// <summary>
        /// Reads the coefficient with F30.
        /// </summary>
        public override void read()
        {
            value = dev.GarvizaCom.F30(dev.Address, settings.GetByte("coeffNo", 0x00));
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
