/*
 * Models one transmitter type. The constructors set its type tag and fill a table of
 * calculation-mode labels. readConfiguration and readSettings then query the device through the
 * bus and register named variable wrappers, either in the device's Vars or in a channel's Vars.
 * Both methods gate groups of variables on firmware checks through softwareGreaterEqual, and most
 * per-channel additions sit in KeyNotFoundException catches so that absent channels are skipped.
 * generateHash turns five variables registered by readConfiguration into an MD5 hex string, and
 * static helpers convert between indices, baud rates, powers of two and label text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Communication;
using Garviza.Util;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace Garviza.Device
{
    public class TS30_X2P_524 : Transmitter
    {
        /// <summary>
        /// Holds the conductivity sensor version text. It stays null unless readConfiguration
        /// reaches the branch where a ConTc channel exists and LF_ON reads true.
        /// </summary>
        private string LF_sensor_ver;

        /// <summary>
        /// Passes the identifiers and the communication configuration to the base. It then creates
        /// the calculations dictionary before init fills it, because init calls Clear and Add on
        /// it.
        /// </summary>
        public TS30_X2P_524(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "S30X2P";
            calculations = new Dictionary<int, String>();
            init();
        }
        /// <summary>
        /// Chains to the main constructor with zero identifiers and an empty configuration
        /// dictionary, so calculations is created and filled on this path too.
        /// </summary>
        public TS30_X2P_524()
            : this(0, 0, 0, 0, new Dictionary<String, Object>())
        {
        }

        /// <summary>
        /// Maps calculation codes to display labels. Clear comes first because init also runs from
        /// finishXmlDeserialisation, and Dictionary.Add throws on a key that is already present.
        /// Codes 7, 8, 9, 10 and 13 get no label here, although isPUnit and setCalcChannelUnit
        /// still handle them.
        /// </summary>
        private void init()
        {
            calculations.Clear();
            calculations.Add(0, tr.translate("inactive", "inaktiv"));
            calculations.Add(1, "P1 – P2");
            calculations.Add(2, "P2 - P1");
            calculations.Add(3, "Sqrt(P1)");
            calculations.Add(4, "Sqrt(P2)");
            calculations.Add(5, "Sqrt(P1 – P2)");
            calculations.Add(6, "Sqrt(P2 – P1)");
            calculations.Add(11, "|P1|");
            calculations.Add(12, "|P1 – P2|");
            calculations.Add(14, tr.translate("curveFittingToPoints", "Kurvenanpassung mit Geraden"));
            calculations.Add(15, tr.translate("PT1000", "PT1000"));
        }
        /// <summary>
        /// Registers firmware-dependent settings first and then the ones every firmware has. The
        /// CH0 part ends in setCalcChannelUnit, which sits outside any catch, so a missing CH0
        /// channel or calculation entry makes this method throw at that call.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] d100_0 = bus.F100(address, 0);
            softwareGreaterEqual(2, 40);
            if (softwareGreaterEqual(19, 20))
            {
                // Reads F32 index 10 once, and all four flags share that byte. Their last numbers
                // differ (0, 4, 5, 6), so each flag picks a different part of it.
                byte f32tmp = bus.F32(address, 10);
                vars.Add("baudrate", new F32Boolean(this, f32tmp, 10, 0, "0 = 9600 Baud; 1 = 115200 Baud", SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add("parity", new F32Boolean(this, f32tmp, 10, 4, SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add("evenParity", new F32Boolean(this, f32tmp, 10, 5, SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add("stopbit", new F32Boolean(this, f32tmp, 10, 6, SecurityLevel.Admin, SecurityLevel.Professional));
            }
            if (softwareGreaterEqual(19, 20))
            {
                // F32 index 4 yields two nibble variables, and the boolean argument selects which
                // nibble each one uses. In the filter formula in the description, a value of 3
                // gives (7 × previous + new) / 8.
                byte f32_4 = bus.F32(address, 4);
                Vars.Add("CNT_TCOMP", new F32Nibble(this, f32_4, 4, false, "Tcomp-Intervall = cnt_Tcomp*temperaturMeasureIntervall", SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add("lowPasFilter", new F32Nibble(this, f32_4, 4, true, "Pn+1 = ((2^lowPasFilter-1)*Pn-1+Pn)/(2^lowPasFilter)", SecurityLevel.Professional, SecurityLevel.Normal));

                byte f32_7 = bus.F32(address, 7);
                vars.Add("adaptiveFilter", new F32Boolean(this, f32_7, 7, 0, SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add("tempLowPasFilterEnabled", new F32Boolean(this, f32_7, 7, 1, SecurityLevel.Professional, SecurityLevel.Normal));
            }

            // From firmware 20.45 on, values come from MODBUS register addresses. Each double is
            // added with width 2, and its address steps by 2 (1008, 1010, …), so neighbouring
            // entries don't overlap.
            if (softwareGreaterEqual(20, 45))
            {
                Vars.Add("CH0_SPS", new F_MODBUS_Double(this, 1008, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("P1_SPS", new F_MODBUS_Double(this, 1010, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("P2_SPS", new F_MODBUS_Double(this, 1012, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("T_SPS", new F_MODBUS_Double(this, 1014, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("TOB1_SPS", new F_MODBUS_Double(this, 1016, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("TOB2_SPS", new F_MODBUS_Double(this, 1018, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("CH0_Accuracy", new F_MODBUS_Double(this, 976, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("P1_Accuracy", new F_MODBUS_Double(this, 978, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("P2_Accuracy", new F_MODBUS_Double(this, 980, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("T_Accuracy", new F_MODBUS_Double(this, 982, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("TOB1_Accuracy", new F_MODBUS_Double(this, 984, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("TOB2_Accuracy", new F_MODBUS_Double(this, 986, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                
                // Sixteen filter coefficients run from 0x4070 to 0x408E in steps of 2. For
                // example, entry 16 is 0x4070 + 15 × 2 = 0x408E.
                Vars.Add("LP-Filter[1]", new F_MODBUS_Double(this, 0x4070, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[2]", new F_MODBUS_Double(this, 0x4072, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[3]", new F_MODBUS_Double(this, 0x4074, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[4]", new F_MODBUS_Double(this, 0x4076, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[5]", new F_MODBUS_Double(this, 0x4078, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[6]", new F_MODBUS_Double(this, 0x407A, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[7]", new F_MODBUS_Double(this, 0x407c, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[8]", new F_MODBUS_Double(this, 0x407e, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[9]", new F_MODBUS_Double(this, 0x4080, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[10]", new F_MODBUS_Double(this, 0x4082, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[11]", new F_MODBUS_Double(this, 0x4084, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[12]", new F_MODBUS_Double(this, 0x4086, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[13]", new F_MODBUS_Double(this, 0x4088, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[14]", new F_MODBUS_Double(this, 0x408a, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[15]", new F_MODBUS_Double(this, 0x408c, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("LP-Filter[16]", new F_MODBUS_Double(this, 0x408e, 2, SecurityLevel.Professional, SecurityLevel.Normal));

                // The three strings are 0x20 apart, which matches their width argument of 32.
                Vars.Add("Product-Number", new F_MODBUS_String(this, 0x4010, 32, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("Product-Name", new F_MODBUS_String(this, 0x4030,32, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("Product-Text", new F_MODBUS_String(this, 0x4050,32, SecurityLevel.Admin, SecurityLevel.Normal));

                Vars.Add("Calibration Year", new F_MODBUS_U16(this, 0x4000, 1, SecurityLevel.Normal, SecurityLevel.Normal));
                Vars.Add("Calibration Date", new F_MODBUS_U16(this, 0x4001, 1, SecurityLevel.Normal, SecurityLevel.Normal));


                Vars.Add("MODBUS Inter-Frame Time 9k6", new F_MODBUS_U8(this, 533, 0xFF, "MODBUS Interframe-Time", SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("MODBUS Inter-Frame Time 115k2", new F_MODBUS_U8(this, 534, 0xFF, "MODBUS Interframe-Time", SecurityLevel.Professional, SecurityLevel.Normal));

                // The inter-byte times are optional. A wrapper is registered only when its Success
                // flag is set. If constructing or adding it throws, the catch removes the key, so
                // the entry is either present after a successful read or absent.
                try
                {
                    F_MODBUS_U8 tmp = new F_MODBUS_U8(this, 540, 0xFF, "MODBUS InterByte-Time", SecurityLevel.Admin, SecurityLevel.Admin);
                    if (tmp.Success)
                    {
                        Vars.Add("MODBUS Inter-Byte Time 9k6", tmp);
                    }
                }
                catch (Exception) { Vars.Remove("MODBUS Inter-Byte Time 9k6"); }

                try
                {
                    F_MODBUS_U8 tmp = new F_MODBUS_U8(this, 541, 0xFF, "MODBUS InterByte-Time", SecurityLevel.Admin, SecurityLevel.Admin);
                    if (tmp.Success)
                    {
                        Vars.Add("MODBUS Inter-Byte Time 115k2", tmp);
                    }
                }
                catch (Exception) { Vars.Remove("MODBUS Inter-Byte Time 115k2"); }

                // Twelve doubles start at 0x3200 with offsets 0 to 22. Their keys differ from the
                // "userValue n" entries added at the end of this method, so both sets can coexist
                // in Vars.
                Vars.Add("USER VALUE[1]", new F_MODBUS_Double(this, 0x3200 + 0, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[2]", new F_MODBUS_Double(this, 0x3200 + 2, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[3]", new F_MODBUS_Double(this, 0x3200 + 4, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[4]", new F_MODBUS_Double(this, 0x3200 + 6, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[5]", new F_MODBUS_Double(this, 0x3200 + 8, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[6]", new F_MODBUS_Double(this, 0x3200 + 10, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[7]", new F_MODBUS_Double(this, 0x3200 + 12, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[8]", new F_MODBUS_Double(this, 0x3200 + 14, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[9]", new F_MODBUS_Double(this, 0x3200 + 16, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[10]", new F_MODBUS_Double(this, 0x3200 + 18, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[11]", new F_MODBUS_Double(this, 0x3200 + 20, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                Vars.Add("USER VALUE[12]", new F_MODBUS_Double(this, 0x3200 + 22, 2, SecurityLevel.Professional, SecurityLevel.Normal));

                Vars.Add("USER_ASCII_16_Chars", new F_MODBUS_String(this, 0x250, 8, SecurityLevel.Professional, SecurityLevel.Normal));
            }

            if (softwareGreaterEqual(19, 20))
            {
                byte f32_15 = bus.F32(address, 15);
                Vars.Add("ConversionSpeedADC", new F32Byte(this, f32_15, 15, SecurityLevel.Admin, SecurityLevel.Normal));
            }

            // CH0's calculation code comes from the buffer of F100 block 2. Both version branches
            // register the same wrapper. The catch skips the step when there is no CH0 channel.
            byte[] d100_2 = bus.F100(address, 2);
            try
            {
                if (softwareGreaterEqual(5, 24))
                {
                    channels["CH0"].Vars.Add("calculation", new FByte(this, d100_2, 2, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                }
                else
                {
                    channels["CH0"].Vars.Add("calculation", new FByte(this, d100_2, 2, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                }
            }
            catch (KeyNotFoundException knfe) { }

            // Sets CH0's unit from the calculation code just registered. This call needs that
            // entry, which is why it comes after the block above.
            setCalcChannelUnit();

            //everything which does not depend on the firmware
            try
            {
                // The whole block shares one catch, and the first channels lookup is what throws.
                // So when CH0 is missing, none of these variables are added.
                channels["CH0"].Vars.Add("threshold", new F30Double(this, 53, SecurityLevel.Professional, SecurityLevel.Normal));
                // Each FZero takes an F30 index followed by two numbers equal to that index minus
                // 64 and the next one up. Here 70 gives 6 and 7; in the same way P1 uses 64 → 0, 1
                // and T uses 72 → 8, 9.
                channels["CH0"].Vars.Add("offset", new FZero(this, 70, 6, 7, true, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("gain", new F30Double(this, 71, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["CH0"].Vars.Add("minValue", new F30Double(this, 90, SecurityLevel.Professional, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("maxValue", new F30Double(this, 91, SecurityLevel.Professional, SecurityLevel.Normal));
                // Eight x points (140–147) and eight y points (148–155) form pairs eight indices
                // apart, so cvx3 at 142 pairs with cvy3 at 150. These are the points for
                // calculation code 14, which init labels as curve fitting.
                channels["CH0"].Vars.Add("cvx1", new F30Double(this, 140, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx2", new F30Double(this, 141, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx3", new F30Double(this, 142, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx4", new F30Double(this, 143, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx5", new F30Double(this, 144, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx6", new F30Double(this, 145, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx7", new F30Double(this, 146, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx8", new F30Double(this, 147, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy1", new F30Double(this, 148, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy2", new F30Double(this, 149, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy3", new F30Double(this, 150, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy4", new F30Double(this, 151, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy5", new F30Double(this, 152, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy6", new F30Double(this, 153, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy7", new F30Double(this, 154, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy8", new F30Double(this, 155, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException knfe) { }

            try
            {
                // Each gain sits at the F30 index right after its channel's offset index, here 64
                // and 65.
                channels["P1"].Vars.Add("offset", new FZero(this, 64, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException knfe) { }

            try
            {
                channels["P2"].Vars.Add("offset", new FZero(this, 66, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException knfe) { }

            // These twelve F30 values are registered whatever the firmware version, at indices 100
            // to 111.
            Vars.Add("userValue 1", new F30Double(this, 100, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 2", new F30Double(this, 101, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 3", new F30Double(this, 102, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 4", new F30Double(this, 103, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 5", new F30Double(this, 104, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 6", new F30Double(this, 105, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 7", new F30Double(this, 106, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 8", new F30Double(this, 107, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 9", new F30Double(this, 108, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 10", new F30Double(this, 109, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 11", new F30Double(this, 110, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 12", new F30Double(this, 111, SecurityLevel.Normal, SecurityLevel.Normal));
        }

        /// <summary>
        /// Retrieve all device configuration variables
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            #region channels
            {
                // A CChannel is always created here and keyed by its own Name. It must exist
                // before readSettings reaches setCalcChannelUnit.
                CChannel ch = new CChannel(this);
                ch.Number = Channel.ChannelNameToNr("Ch0");
                Channels.Add(ch.Name, ch);
            }

            if (softwareGreaterEqual(18, 43))
            {
                // From firmware 18.43 on, F32 index 9 decides whether an analog channel exists.
                // The values 0x00 and 0xFF skip creating it.
                byte f32tmp = bus.F32(this.address, 9);
                if (f32tmp != 0x00 && f32tmp != 0xFF)
                {
                    AChannel ch = new AChannel(this);
                    ch.Number = Channel.ChannelNameToNr("Analog 1");
                    Channels.Add(ch.Name, ch);
                    // Bit 4 of the same byte selects the source. Mask 0x03 keeps the low two bits
                    // as the unit code, so a byte of 0x12 gives source 1 and unit 2.
                    ch.Vars.Add("analogueSourceChannel", new F32Boolean(this, f32tmp, 9, 4, "F32(9) 0 = CH0; 1 = P1", SecurityLevel.Admin, SecurityLevel.Normal));
                    ch.Vars.Add("unit", new F32MaskedByte(this, f32tmp, 9, 0x03, "1 = mA; 2=V", SecurityLevel.Admin, SecurityLevel.Normal));
                }
            }

            try
            {
                // These lookups throw KeyNotFoundException when no channel was registered under
                // "Analog 1", for example on older firmware or when the byte was 0x00 or 0xFF. The
                // catch then skips the whole group.
                channels["Analog 1"].Vars.Add("offset", new F30Double(this, 68, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("gain", new F30Double(this, 69, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("pressureMinSignal", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("pressureMaxSignal", new F30Double(this, 93, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("analogueMinSignal", new F30Double(this, 94, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("analogueMaxSignal", new F30Double(this, 95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException knfe) { }
            #endregion

            #region second access level
            // generateHash reads exactly these five keys. Renaming or removing one here breaks the
            // hash lookup there.
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));
            #endregion
            #region channels extended


            // The conductivity branch runs only when a channel keyed ConTc already exists. Its
            // else branch registers offsets for T, TOB1 and TOB2 but no gains.
            if (Channels.ContainsKey("ConTc"))
            {
                byte f32tmp1 = bus.F32(this.address, 1);
                // Both names wrap bit 7 of the same F32 index 1 byte, differing only in their
                // first security level.
                Vars.Add("Conductivity Sensor", new F32Boolean(this, f32tmp1, 1, 7, "F32(1)", SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("LF_Available", new F32Boolean(this, f32tmp1, 1, 7, "F32(1)", SecurityLevel.Professional, SecurityLevel.Normal));

                byte f32tmp2 = bus.F32(this.address, 28);
                Vars.Add("LF_ON", new F32Boolean(this, f32tmp2, 28, 0, "F32(28)", SecurityLevel.Professional, SecurityLevel.Normal));
                // LF_ON is evaluated as soon as it is added. When it reads false, none of the
                // conductivity variables are registered and LF_sensor_ver stays null.
                if (Vars["LF_ON"].ToBoolean())
                {
                    Vars.Add("Gain Conductivity Range1", new F30Double(this, 121, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gain Conductivity Range2", new F30Double(this, 122, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gain Conductivity Range3", new F30Double(this, 123, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gain Conductivity Range4", new F30Double(this, 124, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gradient conductivity (default 0.0225 -> water)", new F30Double(this, 126, SecurityLevel.Professional, SecurityLevel.Normal));
                    Vars.Add("Cell constant conductivity (default 1.00)", new F30Double(this, 127, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Conductivity Sensor SW-Version", new F30Double(this, 120, SecurityLevel.Professional, SecurityLevel.Normal));


                    // The version text is read from F30 index 120, the same index the
                    // "Conductivity Sensor SW-Version" double wraps.
                    LF_sensor_ver = bus.F30_LFSensVers(this.address, 120);


                    byte f32tmp3 = bus.F32(this.address, 31);
                    Vars.Add("Conductivity Sensor Active Range", new F32Nibble(this, f32tmp3, 31, false, "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)", SecurityLevel.Professional, SecurityLevel.Normal));
                    // The same nibble of F32 index 31 is registered three times: on the device, on
                    // ConTc and on ConRaw. The ConRaw lookup has no catch, so it throws if ConRaw
                    // is missing while ConTc exists and LF_ON is true.
                    Channels["ConTc"].Vars.Add("Conductivity Sensor Active Range", new F32Nibble(this, f32tmp3, 31, false, "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)", SecurityLevel.Professional, SecurityLevel.Normal));
                    Channels["ConRaw"].Vars.Add("Conductivity Sensor Active Range", new F32Nibble(this, f32tmp3, 31, false, "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)", SecurityLevel.Professional, SecurityLevel.Normal));

                    byte f32tmp4 = bus.F32(this.address, 32);
                    // The nibble values 1 to 3 are the codes that index_to_compensationmethod
                    // turns into label text.
                    Vars.Add("Conductivity Temperature Compensation", new F32Nibble(this, f32tmp4, 32, false, "1 = Linear Temperature Compensation@25°C; 2=Linear Temperature Compensation@20°C;3=Temperature Compensation according to Norm", SecurityLevel.Professional, SecurityLevel.Normal));

                    Vars.Add("Date of Calibration Range1", new F30Double(this, 129, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Date of Calibration Range2", new F30Double(this, 130, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Date of Calibration Range3", new F30Double(this, 131, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Date of Calibration Range4", new F30Double(this, 132, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("SN LF", new F30Double(this, 128, SecurityLevel.Professional, SecurityLevel.Normal));
                }
                try
                {
                    // In this branch only T and TOB2 get an offset and a gain. TOB1 gets nothing.
                    channels["T"].Vars.Add("offset", new FZero(this, 72, 8, 9, true, SecurityLevel.Normal, SecurityLevel.Normal));
                    channels["T"].Vars.Add("gain", new F30Double(this, 73, SecurityLevel.Professional, SecurityLevel.Professional));
                }
                catch (KeyNotFoundException knfe) { }

                try
                {
                    channels["TOB2"].Vars.Add("offset", new FZero(this, 76, 12, 13, true, SecurityLevel.Normal, SecurityLevel.Normal));
                    channels["TOB2"].Vars.Add("gain", new F30Double(this, 77, SecurityLevel.Professional, SecurityLevel.Professional));
                }
                catch (KeyNotFoundException knfe) { }
            }
            else
            {
                try
                {
                    channels["T"].Vars.Add("offset", new FZero(this, 72, 8, 9, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException knfe) { }

                try
                {
                    channels["TOB1"].Vars.Add("offset", new FZero(this, 74, 10, 11, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException knfe) { }

                try
                {
                    channels["TOB2"].Vars.Add("offset", new FZero(this, 76, 12, 13, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException knfe) { }

            }
            #endregion

            // From firmware 13.35 on, bit 0 of F32 index 33 is registered as an availability flag.
            if (softwareGreaterEqual(13, 35))
            {
                byte tmpF32 = bus.F32(address, 33);
                Vars.Add("SDI_12_available", new F32Boolean(this, tmpF32, 33, 0, "F32(33)", SecurityLevel.Professional, SecurityLevel.Normal));

                //yes directly into vars, there are also a few vars in the "all view"
                Vars.Add("SDI_12", new F32MaskedByte(this, 153, 20, 153, "0x99 switches to SDI-12 Communication", SecurityLevel.Professional, SecurityLevel.Normal));
            }
        }

        /// <summary>
        /// Returns null until readConfiguration has filled the field in the LF_ON branch.
        /// </summary>
        public string LF_Sensor_Version
        {
            get
            {
                return this.LF_sensor_ver;
            }
        }        

        /// <summary>
        /// Joins the text of the five variables from readConfiguration, hashes its ASCII bytes with
        /// MD5, and strips spaces from KUtil's rendering. The lookups sit before the try, so only
        /// the hashing and the conversion fall into the catch, which makes the method return an
        /// empty string.
        /// </summary>
        protected override string generateHash()
        {
           
            string p1d_c = "";
            string p1c_c = "";
            string p1b_d = "";
            string p1b_c = "";
            string abdt = "";

            p1d_c= vars["P1D_C"].ToString();
            p1c_c = vars["P1C_C"].ToString();
            p1b_d = vars["P1B_D"].ToString();
            p1b_c = vars["P1B_C"].ToString();
            abdt = vars["abdt"].ToString();

           
            
            try
            {
                string joined = p1d_c + p1c_c + p1b_d + p1b_c + abdt;
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                return KUtil.ArrayToString(md5.ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(joined))).Replace(" ","");
                

            }
            catch (Exception e)
            {
            }
            return "";
        }

        /// <summary>
        /// Maps a stored index to a rate: 0 gives 9600 and 1 gives 115200. Any other value throws
        /// InvalidCastException with a translated message that includes the index.
        /// </summary>
        public static int indexToBaudrate(byte index)
        {
            //indices 2 and 3 do not work with modbus protocol because they dont have even parity
            switch (index)
            {
                case 0x00: return 9600;
                case 0x01: return 115200;
                default: throw new InvalidCastException("TS30_X2P.indexToBaudrate -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + index);
            }
        }

        /// <summary>
        /// TS30 only
        /// </summary>
        public static int stateToBaudrate(bool state)
        {
            // Matches bit 0 of F32 index 10 in readSettings, where a set bit means 115200 baud and
            // a clear bit means 9600.
            return (state ? 115200 : 9600);
        }

        /// <summary>
        /// Inverse of indexToBaudrate. Only 9600 and 115200 are accepted, and any other rate
        /// throws.
        /// </summary>
        public static byte baudrateToIndex(int baudrate)
        {
            switch (baudrate)
            {
                case 9600: return 0x00;
                case 115200: return 0x01;
                default: throw new InvalidCastException("TS30_X2P.BaudrateToIndex -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + baudrate);
            }
        }

        /// <summary>
        /// Computes 2^b, so an index of 4 gives 16. SPAToIndex casts the base-2 logarithm to byte,
        /// which drops the fraction, so a value that is not a power of two rounds down: 10 gives
        /// log2 ≈ 3.32 → 3.
        /// </summary>
        public static int indexToSPA(byte b) { return (int)Math.Pow(2, b); }
        public static byte SPAToIndex(int spa) { return (byte)Math.Log(spa, 2); }

        /// <summary>
        /// Turns a range index into text: 0 gives Autorange and 1 to 4 give the four ranges. Any
        /// other value leaves the "nil" marker in place and throws InvalidValueException.
        /// </summary>
        public static string index_to_range(byte ind)
        {
            string val = "nil";
            switch (ind)
            {
                case 0:
                    val = "Autorange";
                    break;
                case 1:
                    val = "Range1-> 0..200uS/cm (0.2ms/cm)";
                    break;
                case 2:
                    val = "Range2-> 0..2000uS/cm (2ms/cm)";
                    break;
                case 3:
                    val = "Range3-> 0..20'000uS/cm (20ms/cm)";
                    break;
                case 4:
                    val = "Range4-> 0..200'000uS/cm (200ms/cm)";
                    break;                
            }
            if (val != "nil")
            {
                return (val);
            }
            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Accepts only 1 to 3, the codes listed for the temperature compensation nibble. Any other
        /// value, 0 included, throws InvalidValueException.
        /// </summary>
        public static string index_to_compensationmethod(byte ind)
        {
            string val = "nil";
            switch (ind)
            {                
                case 1:
                    val = Translator.Instance.translate("lin_25", "Linear Temperature Compensation @25°C");
                    break;
                case 2:
                    val = Translator.Instance.translate("lin_20", "Linear Temperature Compensation @20°C");
                    break;
                case 3:
                    val = Translator.Instance.translate("lin_en27888", "Non-Linear Temperature Compensation (Table) @25°C");
                    break;
            }
            if (val != "nil")
            {
                return (val);
            }
            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }
        /// <summary>
        /// Rebuilds the calculation labels after the base class finishes. The Clear at the start of
        /// init keeps this from failing when entries already exist.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            init();
        }
        /// <summary>
        /// A channel counts as a pressure unit when it is a PChannel, or a CChannel whose
        /// calculation code is 1, 2, 8, 10, 11, 12 or 13. A CChannel without a "calculation" var is
        /// never one.
        /// </summary>
        public override bool isPUnit(Channel c)
        {
            if (c is PChannel)
            {
                return true;
            }
            else if (c is CChannel && c.Vars.ContainsKey("calculation"))
            {
                // With the labels from init, code 12 (|P1 – P2|) returns true, while the
                // square-root codes 3 to 6, curve fitting 14 and PT1000 15 return false.
                byte calculation = c.Vars["calculation"].ToByte();
                //  P1 ?P2
                //  |P1|
                //  |P1 ?P2|
                switch (calculation)
                {
                    // This true set must match the "bar" cases in setCalcChannelUnit, or a channel
                    // could count as a pressure unit while showing another unit.
                    case 1:
                    case 2:
                    case 8:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Maps the CH0 calculation code to a display unit. Codes 1, 2, 8, 10, 11, 12 and 13 give
        /// bar, 7 and 9 give kg/m^3, 15 gives °C, and every other code, including 0, gives "-".
        /// </summary>
        public void setCalcChannelUnit()
        {
            // This lookup has no catch, so it throws when CH0 or its calculation entry is missing.
            // With the codes from init, code 5 (Sqrt(P1 – P2)) ends up in the default and gets
            // "-".
            switch (channels["CH0"].Vars["calculation"].ToByte())
            {
                case 1:  //P1-P2
                case 2:  //P2-P1
                case 8:
                case 10:
                case 11: //|P1|
                case 12: //|P1-P2|
                case 13:
                    channels["CH0"].Unit = "bar";
                    break;    
                case 7:
                case 9:
                    channels["CH0"].Unit = "kg/m^3";
                    break;
                case 15: //PT1000
                    channels["CH0"].Unit = "°C";
                    break;                    
                default:
                    channels["CH0"].Unit = "-";
                    break;
            }
        }
    } //end class TS30_X2P_524

} //end namespace Device
