/*
 * Describes another transmitter type. The constructor fixes its type name, temperature interval
 * tick, fourteen startup units and the display names of channels 6 and 7. readSettings sends one
 * F100 request per parameter block and builds bit-, byte-, nibble- and string-backed variables
 * from each reply. It then adds F30 values and per-channel calibration variables.
 * readConfiguration installs channels 6 and 7 for every device and registers the five variables
 * that generateHash turns into an MD5 fingerprint. tcCtrlToChannel and the two static converters
 * map raw bytes to channels and to unit text.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    public class TLex1 : Transmitter
    {
        #region"constructor"
        /// <summary>
        /// new TLex1
        /// </summary>
        /// <param name="dYear">device year</param>
        /// <param name="dWeek">device week</param>
        /// <param name="dClass">device class</param>
        /// <param name="dGroup">device group</param>
        /// <param name="comConfig">configuration to communicate with device</param>
        public TLex1(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "Lex 1";
            // This is half the tick TLeoRecord uses.
            tempIntervalTic = 0.5;
            startupUnits = new List<string>();
            // Fourteen entries are kept in insertion order, from Bar at index 0 to in Hg at index
            // 13. The lockUnit bits in readSettings follow a different order: hPa is bit 2 of byte
            // 1 there but index 7 here.
            startupUnits.Add("Bar");
            startupUnits.Add("mBar");
            startupUnits.Add("kPa");
            startupUnits.Add("MPa");
            startupUnits.Add("PSI");
            startupUnits.Add("-");
            startupUnits.Add("kp/cm2");
            startupUnits.Add("hPa");
            startupUnits.Add("cm H2O");
            startupUnits.Add("m H2O");
            startupUnits.Add("in H2O");
            startupUnits.Add("ft H2O");
            startupUnits.Add("mm HG");
            startupUnits.Add("in Hg");

            // Unlike TLeoRecord, these names are added for every year and week. The guards check
            // the name values, not the keys 6 and 7.
            if (!alternativeChannelNames.ContainsValue("P1 Min"))
                alternativeChannelNames.Add((byte)6, "P1 Min");
            if (!alternativeChannelNames.ContainsValue("P1 Max"))
                alternativeChannelNames.Add((byte)7, "P1 Max");
        }
        /// <summary>
        /// new TLex1 without paramaters
        /// for example on deserialisation 
        /// </summary>
        public TLex1()
            : this(0, 0, 0, 0, new Dictionary<string, object>{})
        {
        }
        #endregion
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] buff;
            // Thirty-six allowed characters, passed unchanged to every unitName variable.
            List<char> charList = new System.Collections.Generic.List<char>(new char[] {'1','2','3','4','5','6','7','8','9','0',
                'A','b','c','C','d','E','F','G','h','H','J','L','n','o','p','r','s','t','u','U','Z','%','°','-','`',' '});
            // Nine F100 blocks are read in all: 0x02, 0x03, 0x09 to 0x0d, 0x0f and 0x11. buff is
            // reassigned by each request, and each variable is built with the reply of the block
            // just read.
            buff = bus.F100(address, 0x02);
            Vars.Add("temperaturMeasureIntervall", new FByte(this, buff, 0x02, 0x04, SecurityLevel.Admin, SecurityLevel.Normal));
            buff = bus.F100(address, 0x03);
            vars.Add("tCompP1Channel", new F100Nibble(this, buff[1], 0x03, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));
            buff = bus.F100(address, 0x09);
            // Blocks 0x09 to 0x0d each carry one unit name. The block number passed to F100String
            // matches the block just fetched into buff.
            vars.Add("unitName1", new F100String(this, buff, 0x09, 0x00, 0x03, 0xFF, charList, SecurityLevel.Normal, SecurityLevel.Normal));
            buff = bus.F100(address, 0x0a);
            vars.Add("unitName2", new F100String(this, buff, 0x0a, 0x00, 0x03, 0xFF, charList, SecurityLevel.Normal, SecurityLevel.Normal));
            buff = bus.F100(address, 0x0b);
            vars.Add("unitName3", new F100String(this, buff, 0x0b, 0x00, 0x03, 0xFF , charList, SecurityLevel.Normal, SecurityLevel.Normal));
            buff = bus.F100(address, 0x0c);
            vars.Add("unitName4", new F100String(this, buff, 0x0c, 0x00, 0x03, 0xFF , charList, SecurityLevel.Normal, SecurityLevel.Normal));
            buff = bus.F100(address, 0x0d);
            vars.Add("unitName5", new F100String(this, buff, 0x0d, 0x00, 0x03, 0xFF , charList, SecurityLevel.Normal, SecurityLevel.Normal));

            //Bedienverriegelung
            buff = bus.F100(address, 0x0f);
            // Block 0x0f byte 0 is read here. Bits 0 to 3 and 5 to 7 become lock flags; bit 4 has
            // no variable.
            varGroups.Add("lock");
            vars.Add("lockFunctionMin", new F100Boolean(this, buff, 0x0f, 0x00, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionReset", new F100Boolean(this, buff, 0x0f, 0x00, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionOff", new F100Boolean(this, buff, 0x0f, 0x00, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionMano", new F100Boolean(this, buff, 0x0f, 0x00, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroSet", new F100Boolean(this, buff, 0x0f, 0x00, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroRes", new F100Boolean(this, buff, 0x0f, 0x00, 6, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionCont", new F100Boolean(this, buff, 0x0f, 0x00, 7, SecurityLevel.Normal, SecurityLevel.Normal));

            //Einschalt/Ausschaltverhalten
            varGroups.Add("onOff");
            // Block 0x11 is passed as decimal 17 below. Byte 0 is the startup unit. Bytes 1 and 2
            // hold fourteen unit lock bits: all eight of byte 1 plus bits 0 to 5 of byte 2. Byte 4
            // is the power-down value, and byte 3 is not read.
            buff = bus.F100(address, 0x11);
            vars.Add("startupUnit", new FByte(this, buff, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitBar", new F100Boolean(this, buff, 17, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitmBar", new F100Boolean(this, buff, 17, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnithPa", new F100Boolean(this, buff, 17, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitKPa", new F100Boolean(this, buff, 17, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitMPa", new F100Boolean(this, buff, 17, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitPSI", new F100Boolean(this, buff, 17, 1, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitkpcm2", new F100Boolean(this, buff, 17, 1, 6, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitcmH2O", new F100Boolean(this, buff, 17, 1, 7, SecurityLevel.Normal, SecurityLevel.Normal));
            // Byte 2 bits 0 to 5 continue the unit locks; bits 6 and 7 are not mapped.
            vars.Add("lockUnitmH20", new F100Boolean(this, buff, 17, 2, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitinH2O", new F100Boolean(this, buff, 17, 2, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitftH2O", new F100Boolean(this, buff, 17, 2, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitmmHg", new F100Boolean(this, buff, 17, 2, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitinHg", new F100Boolean(this, buff, 17, 2, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser", new F100Boolean(this, buff, 17, 2, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("powerDown", new FByte(this, buff, 17, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            // Like the F30 values below, resolution gets an address instead of a buffer. It is
            // writable only at Admin level.
            vars.Add("resolution", new F30Double(this, 0x5c, SecurityLevel.Admin, SecurityLevel.Normal));

            // Five unit factors at 0x70 to 0x74, as many as the five unitName blocks.
            vars.Add("customUnitFac1", new F30Double(this, 0x70, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac2", new F30Double(this, 0x71, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac3", new F30Double(this, 0x72, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac4", new F30Double(this, 0x73, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac5", new F30Double(this, 0x74, SecurityLevel.Normal, SecurityLevel.Normal));
            // If P1 is missing, the first lookup throws before any Add. The exception is ignored,
            // so P2 is still tried. Calibration offset and gain require Professional for both
            // levels, while the offset requires only Normal.
            try
            {
                channels["P1"].Vars.Add("calibrationOffset", new F30Double(this, 0x40, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("gain", new F30Double(this, 0x41, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("offset", new F30Double(this, 0x34, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            { }
            // P2 uses the next addresses in each series: 0x42, 0x43 and 0x35.
            try
            {
                channels["P2"].Vars.Add("calibrationOffset", new F30Double(this, 0x42, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("gain", new F30Double(this, 0x43, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("offset", new F30Double(this, 0x35, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            { }
           
        }
        /// <summary>
        /// read the parameters, which can be used to indentificate the hole configuration
        /// </summary>
        /// <param name="bus"></param>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            //prevent exceptions if config is lex 1 6-52-?-?
            try
            {
                // Each channel has its own try, so a failure on channel 6 still lets channel 7 be
                // installed. An entry already under the same name is replaced by a new PChannel
                // instead of being kept.
                PChannel ch = new PChannel(this);
                ch.Number = 6;
                // Number is set before Name serves as the dictionary key.
                if (channels.ContainsKey(ch.Name))
                    channels[ch.Name] = ch;
                else
                    channels.Add(ch.Name, ch);
            }
            catch (Exception ex)
            {
                // The exception type and message are logged, and the method carries on.
                log.log(LogLevel.error, "Error adding channel 6:" + ex.GetType().ToString() + "->" + ex.Message);
            }
            try{
                PChannel ch = new PChannel(this);
                ch.Number = 7;
                if (channels.ContainsKey(ch.Name))
                    channels[ch.Name] = ch;
                else
                    channels.Add(ch.Name, ch);
            }
            catch(Exception ex)
            {
                log.log(LogLevel.error, "Error adding channel 7:" + ex.GetType().ToString() + "->" + ex.Message);
            }

            // These are the five inputs of generateHash, at the same addresses TLeoRecord uses.
            vars.Add("P1D_C", new F30Double(this, 0x15, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 0x19, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 0x1c, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 0x1d, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Normal));
        }
        /// <summary>
        /// generate the configuration hash
        /// </summary>
        /// <returns></returns>
        protected override string generateHash()
        {
            try
            {
                // The concatenation order is fixed. A missing key, or a variable still using the
                // throwing base TVar.ToString, ends in the catch and yields an empty string.
                string str = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() + vars["abdt"].ToString();

                // Non-ASCII characters become '?' before hashing. The MD5 digest is formatted by
                // KUtil.ArrayToString and its spaces are removed.
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(str))).Replace(" ", "");
            }
            catch (System.Exception ex)
            { }
            return "";
        }
        /// <summary>
        /// liefert des dem Wert von TC/CRTL gehörende Messprogramm
        /// </summary>
        /// <param name="tc_ctrl"></param>
        /// <returns></returns>
        public Channel tcCtrlToChannel(byte tc_ctrl)
        {
            try
            {
                // Values other than 0x00 to 0x02 fall out of the switch to null. A known value
                // whose channel is absent throws KeyNotFoundException, which also ends in null.
                // Example: 0x01 with no TOB1 channel gives null.
                switch (tc_ctrl)
                {
                    case 0x00: return channels["T"];
                    case 0x01: return channels["TOB1"];
                    case 0x02: return channels["TOB2"];
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            { }
            return null;
        }
        public static string deviceTypeToStr(byte deviceType)
        {
            // This is the inverse of strToDeviceType: 0x00 gives bar and 0x01 gives °C. Any other
            // byte throws InvalidValueException carrying the translated message and the value.
            switch (deviceType)
            {
                case 0x00: return "bar";
                case 0x01: return "°C";
                default: throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + deviceType.ToString());
            }
        }
        public static byte strToDeviceType(string str)
        {
            // Matching is exact and case-sensitive, so Bar with a capital B throws. Both accepted
            // strings round-trip through deviceTypeToStr.
            switch (str)
            {
                case "bar": return 0x00;
                case "°C": return 0x01;
                default: throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + str);
            }
        }
    }
}
