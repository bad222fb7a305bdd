/*
 * Models the dV-2 device, with device group 5 treated as the dV-2 Cool variant. readSettings reads
 * F100 blocks 2, 3, 9 to 13 and 15 to 17 and registers filter, lock, unit and power variables,
 * plus calibration entries on channels P1 and P2 when they exist; group 5 skips the five user unit
 * names and factors. readConfiguration installs channels 6 and 7 and the five variables that
 * generateHash joins into an MD5 text. StartupUnits returns five placeholder unit names, replaced
 * by the unitName variables once readSettings has loaded them.
 */
using System;
using System.Collections.Generic;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    public class TdV2_Brinetia : Transmitter {
        public TdV2_Brinetia(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig) {
            type = "dV-2_Brinetia";
            if (dGroup == 5)
                type = "dV-2 Cool";
            tempIntervalTic = 0.5;
            // Five placeholders, one per user unit; StartupUnits writes into slots 0 to 4 in
            // place, so the list has to keep five entries.
            startupUnits = new List<string>();
            startupUnits.Add("UserUnit1");
            startupUnits.Add("UserUnit2");
            startupUnits.Add("UserUnit3");
            startupUnits.Add("UserUnit4");
            startupUnits.Add("UserUnit5");
            // Channel numbers 6 and 7 are the ones readConfiguration creates.
            alternativeChannelNames.Add(6, "P Test");
            alternativeChannelNames.Add(7, "t Test");
        }

        public TdV2_Brinetia()
            : this(0, 0, 0, 0, new Dictionary<string, object>()) {
        }

        public override List<string> StartupUnits {
            // Copies each unitName variable that exists into its slot of the stored list before
            // returning it, so callers get the same list object that later reads update; in group
            // 5, where readSettings adds no unitName variables, the placeholders remain.
            get {
                if (vars.ContainsKey("unitName1") && startupUnits != null)
                    startupUnits[0] = vars["unitName1"].ToString();
                if (vars.ContainsKey("unitName2") && startupUnits != null)
                    startupUnits[1] = vars["unitName2"].ToString();
                if (vars.ContainsKey("unitName3") && startupUnits != null)
                    startupUnits[2] = vars["unitName3"].ToString();
                if (vars.ContainsKey("unitName4") && startupUnits != null)
                    startupUnits[3] = vars["unitName4"].ToString();
                if (vars.ContainsKey("unitName5") && startupUnits != null)
                    startupUnits[4] = vars["unitName5"].ToString();
                return startupUnits;
            }
            set { startupUnits = value; }
        }

        public override void readSettings(GarvizaProtocoll bus) {
            byte[] content;
            // Allowed characters for the unit name strings, passed to each F100String.
            List<char> possibleCharacters = new List<char>(new char[] {'1', '2', '3', '4', '5', '6', '7',
            '8', '9', '0', 'A', 'b', 'c', 'C', 'd', 'E', 'F', 'G', 'h', 'H', 'J', 'L', 'n', 'o',
            'p', 'r', 's', 't', 'u', 'U', 'Z', '%', '°', '-', '`' , ' '});

            // Block 2 supplies only temperaturMeasureIntervall, taken from byte 4.
            content = bus.F100(address, 2);
            Vars.Add("temperaturMeasureIntervall", new FByte(this, content, 2, 4,
                SecurityLevel.Admin, SecurityLevel.Normal));

            // In block 3 both tComp channel nibbles come from content[1] and differ only in the
            // final flag; byte 2 packs flag bits 0 and 1 plus two masked fields, where 0x1C covers
            // bits 2 to 4 for overSamplingRatio and 0x60 covers bits 5 and 6 for samplePerAverage.
            content = bus.F100(address, 3);
            vars.Add("tCompP1Channel", new F100Nibble(this, content[1], 3, 1, false,
                SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("tCompP2Channel", new F100Nibble(this, content[1], 3, 1, true,
                SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("adaptiveFilter", new F100Boolean(this, content, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, content, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("overSamplingRatio", new F100MaskedByte(this, content, 3, 2, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("samplePerAverage", new F100MaskedByte(this, content, 3, 2, 0x60, SecurityLevel.Admin, SecurityLevel.Normal));


            // Group 5 has no user unit names; for other groups, blocks 9 to 13 each supply one
            // name.
            if (deviceGroup != 5) {
                content = bus.F100(address, 9);
                vars.Add("unitName1", new F100String(this, content, 9, 0, 3, 32, possibleCharacters,
                    SecurityLevel.Normal, SecurityLevel.Normal));
                content = bus.F100(address, 10);
                vars.Add("unitName2", new F100String(this, content, 10, 0, 3, 32, possibleCharacters,
                    SecurityLevel.Normal, SecurityLevel.Normal));
                content = bus.F100(address, 11);
                vars.Add("unitName3", new F100String(this, content, 11, 0, 3, 32, possibleCharacters,
                    SecurityLevel.Normal, SecurityLevel.Normal));
                content = bus.F100(address, 12);
                vars.Add("unitName4", new F100String(this, content, 12, 0, 3, 32, possibleCharacters,
                    SecurityLevel.Normal, SecurityLevel.Normal));
                content = bus.F100(address, 13);
                vars.Add("unitName5", new F100String(this, content, 13, 0, 3, 32, possibleCharacters,
                    SecurityLevel.Normal, SecurityLevel.Normal));
            }


            // The lock group name is registered before its eight flags, which take bits 0 to 7 of
            // byte 0 in block 15.
            content = bus.F100(address, 15);
            varGroups.Add("lock");
            vars.Add("lockFunctionOff", new F100Boolean(this, content, 15, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMax", new F100Boolean(this, content, 15, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMin", new F100Boolean(this, content, 15, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionReset", new F100Boolean(this, content, 15, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMano", new F100Boolean(this, content, 15, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroSet", new F100Boolean(this, content, 15, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroRes", new F100Boolean(this, content, 15, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionCont", new F100Boolean(this, content, 15, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));

            // deviceTyp is byte 0 of block 16; deviceTypeToStr turns its 0 or 1 into a unit text.
            content = bus.F100(address, 16);
            vars.Add("deviceTyp", new FByte(this, content, 16, 0, SecurityLevel.Admin, SecurityLevel.Normal));

            // Block 17 carries startupUnit in byte 0, the five per-unit lock flags in bits 0 to 4
            // of byte 1, and powerDown in byte 4.
            content = bus.F100(address, 17);
            vars.Add("startupUnit", new FByte(this, content, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser1", new F100Boolean(this, content, 17, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser2", new F100Boolean(this, content, 17, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser3", new F100Boolean(this, content, 17, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser4", new F100Boolean(this, content, 17, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser5", new F100Boolean(this, content, 17, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            vars.Add("powerDown", new FByte(this, content, 17, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            // resolution is registered for every group, and the customUnitFac values at F30 112 to
            // 116 only outside group 5, in step with the unit names.
            vars.Add("resolution", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
            if (deviceGroup != 5) {
                vars.Add("customUnitFac1", new F30Double(this, 112, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac2", new F30Double(this, 113, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac3", new F30Double(this, 114, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac4", new F30Double(this, 115, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac5", new F30Double(this, 116, SecurityLevel.Normal, SecurityLevel.Normal));
            }

            // Each channel has its own try block: if channels lacks P1, the indexer throws
            // KeyNotFoundException before anything is added, and P2 is still handled.
            try {
                channels["P1"].Vars.Add("calibrationOffset", new F30Double(this, 64,
                    SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("offset", new FZero(this, 52, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException ex) {
                //channels has no P1 -> therefor because of getting no entry we are finished
            }

            try {
                channels["P2"].Vars.Add("calibrationOffset", new F30Double(this, 66,
                    SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("offset", new FZero(this, 53, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException ex) {
                //channels has no P2 -> therefor because of getting no entry we are finished
            }
        }

        public override void readConfiguration(GarvizaProtocoll bus) {
            // Builds new channels numbered 6 and 7 and stores each under its Name, replacing any
            // existing entry, so a repeated call does not fail on a duplicate key; the earlier
            // channel objects and their Vars leave the collection.
            PChannel c = new PChannel(this);
            c.Number = 6;
            if (channels.ContainsKey(c.Name))
                channels[c.Name] = c;
            else
                channels.Add(c.Name, c);
            c = new PChannel(this);
            c.Number = 7;
            if (channels.ContainsKey(c.Name))
                channels[c.Name] = c;
            else
                channels.Add(c.Name, c);


            // These are the five keys generateHash reads.
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));
        }

        /// <summary>
        /// Joins the five variables in a fixed order (concatenation calls ToString on the last four
        /// implicitly), ASCII-encodes the text, hashes it with MD5 and strips spaces from KUtil's
        /// text; the lookups sit inside the try here, so a missing variable gives an empty string.
        /// </summary>
        protected override string generateHash() {
            try {
                string all = vars["P1D_C"].ToString() +
                    vars["P1C_C"] +
                    vars["P1B_D"] +
                    vars["P1B_C"] +
                    vars["abdt"];
                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.ASCII.GetBytes(all))).Replace(" ", "");
            }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// Control byte 0, 1 and 2 select channel T, TOB1 and TOB2; any other byte, or a selected
        /// channel missing from the collection, returns null.
        /// </summary>
        public Channel tcCtrlToChannel(byte tc_ctrl) {
            try {
                switch (tc_ctrl) {
                    case 0:
                        return channels["T"];
                    case 1:
                        return channels["TOB1"];
                    case 2:
                        return channels["TOB2"];
                }
            }
            catch (KeyNotFoundException ex) { }
            return null;
        }

        /// <summary>
        /// Turns the deviceTyp byte into a unit text: 0 is bar and 1 is °C; other values throw
        /// InvalidValueException with the value appended.
        /// </summary>
        public static string deviceTypeToStr(byte deviceType) {
            switch (deviceType) {
                case 0:
                    return "bar";
                case 1:
                    return "°C";
                default:
                    throw new Communication.InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + deviceType);
            }
        }

        /// <summary>
        /// Inverse of deviceTypeToStr; the match is exact and case-sensitive, so only "bar" and
        /// "°C" are accepted.
        /// </summary>
        public static byte strToDeviceType(string str) {
            switch (str) {
                case "bar":
                    return 0;
                case "°C":
                    return 1;
                default:
                    throw new Communication.InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + str);
            }
        }
    }
}
