using System;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// TVarModbus 16Bit Reading
    /// </summary>
    public class F_MODBUS_U16 : TVar
    {
        /// <summary>
        /// One 16-bit Modbus register value.
        /// </summary>
        protected ushort value;

        public ushort Value { get => value; set => this.value = value; }
        public override string Description { get => base.Description; set => base.Description = value; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The start adress of the Modbus Data</param>
        /// <param name="number_of_registers">Number of Modbus registers</param>
        public F_MODBUS_U16(GarvizaDevice dev, UInt16 start_address, UInt16 number_of_registers, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, start_address, number_of_registers, "F3_MODBUS(Addr=" + String.Format("0x{0:X}", start_address) + " CntReg=" + number_of_registers.ToString() + ")", minWriteLevel, minReadLevel)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The start adress of the Modbus Data</param>
        /// <param name="number_of_registers">Number of Modbus registers</param>
        /// <param name="description">The Description for the lists</param>
        public F_MODBUS_U16(GarvizaDevice dev, UInt16 start_address, UInt16 number_of_registers, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, start_address, number_of_registers, 0xFFFF, description, minWriteLevel, minReadLevel)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The start adress of the Modbus Data</param>
        /// <param name="number_of_registers">Number of Modbus registers</param>
        /// <param name="description">The Description for the lists</param>
        public F_MODBUS_U16(GarvizaDevice dev, UInt16 start_address, UInt16 number_of_registers, UInt16 maxValue, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            // The settings must exist before read, because read takes the address and count from
            // them.
            this.settings.Set("start_address", start_address);
            this.settings.Set("number_of_registers", number_of_registers);
            this.settings.Set("maxValue", maxValue);
            // A failed read during construction is ignored, and the value stays 0.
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
        public F_MODBUS_U16()
             : base()
        {
        }

        public override void write(String s)
        {
            ushort val;

            // Text that does not parse as 0..65535 is dropped without a write or an error.
            if (ushort.TryParse(s, out val))
            {
                this.write(val);
            }
        }
        
        public override void write(ushort d)
        {
            byte low;
            byte high;

            // The access and range checks run before anything is sent.
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            //Umrechnen
            if (settings.GetUShort("maxValue", 0xFFFF) < d)
            {
                throw new InvalidValueException((d).ToString() + tr.translate("valueToBigMaximum", "is zu gross. Die grösstmögliche Zahl ist:") + settings.GetUShort("maxValue", 0xFFFF).ToString());
            }
            // The value is sent high byte first: 0x1234 gives high 0x12 and low 0x34.
            low = (byte)(d & 255);
            high = (byte)(d >> 8);

            //Ausgabe
            dev.GarvizaCom.F6_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), high, low);

            // There is no read-back here. The value is stored once the write call returns.
            this.value = d;
        }

        public override void read()
        {
            byte[] b;

            b = dev.GarvizaCom.F3_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), Settings.GetUShort("number_of_registers", 2));

            // 131 is 0x83, the Modbus exception response to function 3 (0x80 | 3). In that case
            // the value reads as 0.
            if (b[1] == 131) //Fehler bei der Werte-abfrage
            {
                this.value = 0;
            }
            else
            {
                this.value = 0;
                // b[2] is the byte count, and b[3]/b[4] are the first register, high byte first:
                // 0x01, 0x2C gives 300. Any further requested registers are not used.
                this.value = (ushort)((256 * b[3]) + b[4]);
            }
        }

        public override String ToString()
        {
            return this.value.ToString();
        }
        
        public override ushort ToUInt16()
        {
            return this.value;
        }
    }

    /// <summary>
    /// TVarModbus 8Bit Reading
    /// </summary>
    public class F_MODBUS_U8 : TVar
    {
        /// <summary>
        /// One byte carried in the low half of a single Modbus register.
        /// </summary>
        protected byte value;
        protected bool success;

        public byte Value { get => value; set => this.value = value; }
        public bool Success { get => success; set => success = value; }

        public override string Description { get => base.Description; set => base.Description = value; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The start adress of the Modbus Data</param>
        public F_MODBUS_U8(GarvizaDevice dev, UInt16 start_address, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, start_address, "F3_MODBUS(Addr=" + String.Format("0x{0:X}", start_address) + ")", minWriteLevel, minReadLevel)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The start adress of the Modbus Data</param>
        /// <param name="description">The Description for the lists</param>
        public F_MODBUS_U8(GarvizaDevice dev, UInt16 start_address, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev, start_address, (byte)0xFF, description, minWriteLevel, minReadLevel)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="start_address">The start adress of the Modbus Data</param>
        /// <param name="description">The Description for the lists</param>
        public F_MODBUS_U8(GarvizaDevice dev, UInt16 start_address, byte maxValue, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, description, minWriteLevel, minReadLevel)
        {
            this.settings.Set("start_address", start_address);
            this.settings.Set("maxValue", maxValue);
            // Success records whether the read during construction worked. A failure leaves the
            // value at 0.
            try
            {
                this.read();
                this.success = true;
            }
            catch (Exception)
            {
                this.success = false;
            }
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public F_MODBUS_U8()
            : base()
        {
        }

        public override void write(String s)
        {
            byte b;

            // Text that does not parse as 0..255 is dropped without a write or an error.
            if (byte.TryParse(s, out b))
            {
                this.write(b);
            }
        }
        
        public override void write(byte d)
        {
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            // The access and range checks run before anything is sent.
            if (settings.GetByte("maxValue", 0xFF) < d)
            {
                throw new InvalidValueException((d).ToString() + tr.translate("valueToBigMaximum", "is zu gross. Die grösstmögliche Zahl ist:") + settings.GetByte("maxValue", 0xFF).ToString());
            }

            //Ausgabe
            dev.GarvizaCom.F6_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), 0, d);

            // The register's high byte is always sent as 0, and there is no read-back.
            this.value = d;
        }

        public override void read()
        {
            byte[] b;

            // Exactly one register is requested.
            b = dev.GarvizaCom.F3_MODBUS(this.dev.Address, Settings.GetUShort("start_address", 0), 1);

            if (b[1] == 131) //Fehler bei der Werte-abfrage
            {
                this.value = 0;
            }
            else
            {
                this.value = 0;
                // Only the low byte of the register is kept. b[3], the high byte, is ignored.
                this.value = b[4];
            }
        }

        public override String ToString()
        {
            return this.value.ToString();
        }
        
        public override byte ToByte()
        {
            return this.value;
        }
    }
}
