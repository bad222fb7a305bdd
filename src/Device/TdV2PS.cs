using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// A dV-2 PS transmitter that builds its channels and named vars from bus reads.
    /// readConfiguration adds the switch and pressure channels and the vars hashed by generateHash.
    /// readSettings then maps the F100 blocks onto vars, and it attaches switch and calibration
    /// vars only to channels that already exist. So readConfiguration has to run first for the
    /// per-channel vars to appear.
    /// </summary>
    public class TdV2PS : Transmitter
    {
        /// <summary>
        /// The getter overlays the device's unit-name vars onto the default list in place. Once
        /// readSettings has added unitName1 to unitName5, the list returns the names read from the
        /// device. Until then it returns whatever the constructor or setter put there.
        /// </summary>
        public override List<string> StartupUnits
        {
            get
            {
                // Each write uses a fixed index from 0 to 4. The list must hold at least five
                // entries whenever these vars exist, as the constructor's list does.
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
            // A list assigned here is not returned as given: the next get overwrites its first
            // five entries from vars if those keys are present.
            set { startupUnits = value; }
        }


        /// <summary>
        /// The date and class arguments go straight to the base class. This constructor only sets
        /// type data and defaults; nothing is read from the bus here.
        /// </summary>
        public TdV2PS(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "dV-2 PS";
            tempIntervalTic = 0.5;

            // There are five default names, one per unitName var, in the same order, so index 0
            // pairs with unitName1.
            startupUnits = new List<string>();
            startupUnits.Add("UserUnit1");
            startupUnits.Add("UserUnit2");
            startupUnits.Add("UserUnit3");
            startupUnits.Add("UserUnit4");
            startupUnits.Add("UserUnit5");

            // The guard is by name, not by key. If any entry already maps to "P1 Min", nothing is
            // added, whatever its key.
            if (!alternativeChannelNames.ContainsValue("P1 Min"))
                this.alternativeChannelNames.Add(6, "P1 Min");
            if (!alternativeChannelNames.ContainsValue("P1 Max"))
                this.alternativeChannelNames.Add(7, "P1 Max");
        }

        /// <summary>
        /// This delegates with zeros for every numeric argument and an empty communication config.
        /// </summary>
        public TdV2PS() : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// Maps the F100 blocks of the device onto named vars. Each block is fetched once and
        /// shared by every var that reads a byte or bit from it, so the block number passed to each
        /// var must match the block held in buffer.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {
            // These are the characters permitted in unit names. The same list instance is shared
            // by all five unit-name vars below.
            List<char> unitNameChars = new List<char>(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', 'A', 'b', 'c', 'C', 'd', 'E', 'F', 'G', 'h', 'H', 'J', 'L', 'n', 'o', 'p', 'r', 's', 't', 'u', 'U', 'Z', '%', '°', '-', '`', ' ' });

            // Each bus.F100 call fetches one block into a fresh array. Every var built before the
            // next call shares this array, and the block number passed to each must equal the one
            // fetched.
            byte[] buffer = bus.F100(this.address, 2);
            this.Vars.Add("temperaturMeasureIntervall", new FByte(this, buffer, 2, 4, SecurityLevel.Admin, SecurityLevel.Professional));

            buffer = bus.F100(this.address, 3);
            // Both temperature-compensation vars read the single byte buffer[1] rather than the
            // whole block. They differ only in the boolean argument.
            this.vars.Add("tCompP1Channel", new F100Nibble(this, buffer[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("tCompP2Channel", new F100Nibble(this, buffer[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("adaptiveFilter", new F100Boolean(this, buffer, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Professional));
            this.vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, buffer, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Professional));
            // The two masked vars share byte 2 of block 3 with the booleans above. In binary, 28
            // is 00011100 and 96 is 01100000, so neither touches bits 0 and 1, which the booleans
            // use.
            this.vars.Add("overSamplingRatio", new F100MaskedByte(this, buffer, 3, 2, 28, SecurityLevel.Admin, SecurityLevel.Admin));
            this.vars.Add("samplePerAverage", new F100MaskedByte(this, buffer, 3, 2, 96, SecurityLevel.Admin, SecurityLevel.Professional));

            // Each unit name lives in its own block, 9 to 13, so buffer is refetched before every
            // F100String.
            buffer = bus.F100(this.address, 9);
            this.vars.Add("unitName1", new F100String(this, buffer, 9, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 10);
            this.vars.Add("unitName2", new F100String(this, buffer, 10, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 11);
            this.vars.Add("unitName3", new F100String(this, buffer, 11, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 12);
            this.vars.Add("unitName4", new F100String(this, buffer, 12, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
            buffer = bus.F100(this.address, 13);
            this.vars.Add("unitName5", new F100String(this, buffer, 13, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));

            // The "lock" group is registered before the lock flags are added.
            this.varGroups.Add("lock");
            buffer = bus.F100(this.address, 15);
            // Block 15 packs fourteen lock flags: byte 0 bits 0 to 7, then byte 1 bits 0 to 5.
            this.vars.Add("lockFunctionOff", new F100Boolean(this, buffer, 15, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionMax", new F100Boolean(this, buffer, 15, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionMin", new F100Boolean(this, buffer, 15, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionReset", new F100Boolean(this, buffer, 15, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionMano", new F100Boolean(this, buffer, 15, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionZeroSet", new F100Boolean(this, buffer, 15, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionZeroRes", new F100Boolean(this, buffer, 15, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionCont", new F100Boolean(this, buffer, 15, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionSSet", new F100Boolean(this, buffer, 15, 1, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionSw1H", new F100Boolean(this, buffer, 15, 1, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionSw1L", new F100Boolean(this, buffer, 15, 1, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionSw2H", new F100Boolean(this, buffer, 15, 1, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionSw2L", new F100Boolean(this, buffer, 15, 1, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("lockFunctionSEnd", new F100Boolean(this, buffer, 15, 1, 5, SecurityLevel.Admin, SecurityLevel.Normal));

            // Block 17 holds the startup unit in byte 0, the per-unit locks in byte 1 and
            // powerDown in byte 4.
            buffer = bus.F100(this.address, 17);
            this.vars.Add("startupUnit", new FByte(this, buffer, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            // Bits 0 to 4 line up with the five user units, so lockUnitUser1 pairs with unitName1.
            this.vars.Add("lockUnitUser1", new F100Boolean(this, buffer, 17, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("lockUnitUser2", new F100Boolean(this, buffer, 17, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("lockUnitUser3", new F100Boolean(this, buffer, 17, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("lockUnitUser4", new F100Boolean(this, buffer, 17, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("lockUnitUser5", new F100Boolean(this, buffer, 17, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            this.vars.Add("powerDown", new FByte(this, buffer, 17, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            // Block 18 serves both switches: byte 0 belongs to Switch 1 and byte 1 to Switch 2.
            // Within each byte, mask 7 (bits 0 to 2) selects the source channel, and bits 3 to 5
            // hold the flags.
            buffer = bus.F100(this.address, 18);

            // The channel lookup throws before any Add if readConfiguration has not created
            // "Switch 1". In that case the whole switch group is skipped silently, rather than
            // half-added.
            try {
                (this.channels["Switch 1"]).Vars.Add("switchSourceChannel", new F100MaskedByte(this, buffer, 18, 0, 7, SecurityLevel.Professional, SecurityLevel.Normal));
                (this.channels["Switch 1"]).Vars.Add("switchNormalClose", new F100Boolean(this, buffer, 18, 0, 3, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 1"]).Vars.Add("switchWindow", new F100Boolean(this, buffer, 18, 0, 4, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 1"]).Vars.Add("switchOutputEnabled", new F100Boolean(this, buffer, 18, 0, 5, true, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 1"]).Vars.Add("switchLowerThreshold", new F30Double(this, 72, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 1"]).Vars.Add("switchUpperThreshold", new F30Double(this, 73, SecurityLevel.Normal, SecurityLevel.Normal));
            } catch (KeyNotFoundException) { }

            // The layout matches Switch 1 except for byte 1 and the F30 numbers 78 and 79.
            try {
                (this.channels["Switch 2"]).Vars.Add("switchSourceChannel", new F100MaskedByte(this, buffer, 18, 1, 7, SecurityLevel.Professional, SecurityLevel.Normal));
                (this.channels["Switch 2"]).Vars.Add("switchNormalClose", new F100Boolean(this, buffer, 18, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 2"]).Vars.Add("switchWindow", new F100Boolean(this, buffer, 18, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 2"]).Vars.Add("switchOutputEnabled", new F100Boolean(this, buffer, 18, 1, 5, true, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 2"]).Vars.Add("switchLowerThreshold", new F30Double(this, 78, SecurityLevel.Normal, SecurityLevel.Normal));
                (this.channels["Switch 2"]).Vars.Add("switchUpperThreshold", new F30Double(this, 79, SecurityLevel.Normal, SecurityLevel.Normal));
            } catch (KeyNotFoundException) { }

            // F30Double vars take a number but no buffer, so they do not depend on the blocks
            // fetched above.
            this.vars.Add("resolution", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));

            // There is one factor per user unit, numbered consecutively from 112 for unitName1 to
            // 116 for unitName5.
            this.vars.Add("customUnitFac1", new F30Double(this, 112, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customUnitFac2", new F30Double(this, 113, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customUnitFac3", new F30Double(this, 114, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customUnitFac4", new F30Double(this, 115, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customUnitFac5", new F30Double(this, 116, SecurityLevel.Normal, SecurityLevel.Normal));

            try {
                // If no channel is named "P1", this lookup throws first, and the calibration vars
                // are skipped for that channel.
                this.channels["P1"].Vars.Add("calibrationOffset", new F30Double(this, 64, SecurityLevel.Professional, SecurityLevel.Professional));
                this.channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Professional, SecurityLevel.Professional));
                this.channels["P1"].Vars.Add("offset", new FZero(this, 52, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            } catch (KeyNotFoundException) { }

            try {
                // This mirrors P1, with the next pair of F30 numbers and the next FZero arguments.
                this.channels["P2"].Vars.Add("calibrationOffset", new F30Double(this, 66, SecurityLevel.Professional, SecurityLevel.Professional));
                this.channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Professional, SecurityLevel.Professional));
                this.channels["P2"].Vars.Add("offset", new FZero(this, 53, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
            } catch (KeyNotFoundException) { }

        }

        /// <summary>
        /// This must run before readSettings, which attaches vars to the channels created here. The
        /// switch channels take their numbers from their names.
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            SChannel ch = new SChannel(this);
            ch.Number = Channel.ChannelNameToNr("Switch 1");
            this.channels.Add("Switch 1", ch);

            ch = new SChannel(this);
            ch.Number = Channel.ChannelNameToNr("Switch 2");
            this.channels.Add("Switch 2", ch);

            // The pressure channels get fixed numbers 6 and 7, matching the alternative-name keys
            // set in the constructor. An existing channel with the same Name is replaced rather
            // than duplicated.
            PChannel ch1 = new PChannel(this);
            ch1.Number = 6;
            if (channels.ContainsKey(ch1.Name))
                channels[ch1.Name] = ch1;
            else
                this.channels.Add(ch1.Name, ch1);

            ch1 = new PChannel(this);
            ch1.Number = 7;
            if (channels.ContainsKey(ch1.Name))
                channels[ch1.Name] = ch1;
            else
                this.channels.Add(ch1.Name, ch1);

            // These five vars are the inputs to generateHash. Renaming or dropping one makes
            // generateHash return an empty string.
            this.vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));
        }

        /// <summary>
        /// The five vars are joined as strings in a fixed order, encoded as ASCII and hashed with
        /// MD5. The hex text has its spaces removed. Reordering the terms changes every hash, and
        /// non-ASCII characters encode as '?'.
        /// </summary>
        protected override string generateHash()
        {
            try
            {
                string paras = vars["P1D_C"].ToString() +
                               vars["P1C_C"].ToString() +
                               vars["P1B_D"].ToString() +
                               vars["P1B_C"].ToString() +
                               vars["abdt"].ToString();
                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(paras))).Replace(" ", "");
            }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// This maps a temperature-compensation control byte to a channel: 0 gives "T", 1 gives
        /// "TOB1" and 2 gives "TOB2". Any other value, or a named channel that is not present,
        /// returns null.
        /// </summary>
        public Channel tcCtrlToChannel(byte tc_ctrl)
        {
            try
            {
                switch (tc_ctrl)
                {
                    case 0: return this.channels["T"];
                    case 1: return this.channels["TOB1"];
                    case 2: return this.channels["TOB2"];
                }
            }
            catch (KeyNotFoundException) { }
            return null;
        }
        #region deviceType

        /// <summary>
        /// This decodes the device-type byte: 0x00 becomes "bar" and 0x01 becomes "°C". Anything
        /// else throws InvalidValueException, with the translated message followed by the value.
        /// </summary>
        public static string deviceTypeToStr(byte deviceType)
        {
            switch (deviceType)
            {
                case 0x00: return "bar";
                case 0x01: return "°C";
                default: throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + deviceType);
            }
        }

        /// <summary>
        /// This is the inverse of deviceTypeToStr. It needs an exact, case-sensitive match, so
        /// "BAR" or a null string throws.
        /// </summary>
        public static byte strToDeviceType(string str)
        {
            switch (str)
            {
                case "bar": return 0x00;
                case "°C": return 0x01;
                default: throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + str);
            }
        }

        #endregion
    }
}
