/*
 * Defines a transmitter device whose constructor sets its type text, temperature interval and five
 * default startup unit names, and registers alternative names for channels 6 and 7. readSettings
 * reads blocks with bus.F100 and registers filter, unit-name, lock, startup-unit and calibration
 * vars; for group 5 it skips unit names and custom unit factors. readConfiguration adds the
 * channels numbered 6 and 7 and the five temperature-compensation vars that generateHash digests.
 * The StartupUnits getter copies any unit names that were read over the defaults. Static helpers
 * convert between a device-type byte and its unit text.
 */
using System;
using System.Collections.Generic;

using Garviza.Communication;
using Garviza.Util;
using System.Security.Cryptography;
using System.Text;

namespace Garviza.Device
{
    /// <summary>
    /// tdV2 Sensor
    /// </summary>
    public class TdV2 : Transmitter
    {
        /// <summary>
        /// The getter writes the text of unitName1 to unitName5 into positions 0 to 4 when those
        /// vars exist. For group 5 they are never added, so the UserUnit defaults remain. Once unit
        /// names exist, a list given to the setter needs at least five entries, or the list indexer
        /// throws.
        /// </summary>
        public override List<string> StartupUnits
        {
            get 
            {
                if (vars.ContainsKey("unitName1") && startupUnits != null) startupUnits[0] = vars["unitName1"].ToString();
                if (vars.ContainsKey("unitName2") && startupUnits != null) startupUnits[1] = vars["unitName2"].ToString();
                if (vars.ContainsKey("unitName3") && startupUnits != null) startupUnits[2] = vars["unitName3"].ToString();
                if (vars.ContainsKey("unitName4") && startupUnits != null) startupUnits[3] = vars["unitName4"].ToString();
                if (vars.ContainsKey("unitName5") && startupUnits != null) startupUnits[4] = vars["unitName5"].ToString();
                return startupUnits;
            }
            // Replaces the whole list; the next get still overwrites its first five positions from
            // the unit-name vars.
            set { startupUnits = value; }
        }

        /// <summary>
        /// Constructor with serial->date and device-configuration parameter
        /// </summary>
        /// <param name="dYear">year of construction</param>
        /// <param name="dWeek">week of construction</param>
        /// <param name="dClass">device class</param>
        /// <param name="dGroup">device group</param>
        /// <param name="comConfig">com-configuration</param>
        public TdV2(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "dV-2";
            // Group 5 is also the group for which readSettings skips unit names and custom unit
            // factors.
            if (dGroup == 5) type = "dV-2 Cool";
            // This is half the 1.0 interval TDCX uses.
            tempIntervalTic = 0.5;
            startupUnits = new List<string>();
            // Five placeholders fill indexes 0 to 4 so the StartupUnits getter can overwrite them
            // by position.
            startupUnits.Add("UserUnit1");
            startupUnits.Add("UserUnit2");
            startupUnits.Add("UserUnit3");
            startupUnits.Add("UserUnit4");
            startupUnits.Add("UserUnit5");
            //P-man
            if( !alternativeChannelNames.ContainsValue( "P1 Min" ) ) alternativeChannelNames.Add( 6,"P1 Min");
            if( !alternativeChannelNames.ContainsValue( "P1 Max" ) ) alternativeChannelNames.Add( 7,"P1 Max");
        }
        /// <summary>
        /// Standard-Contrcutor.
        /// </summary>
        public TdV2()
            : this(0, 0, 0, 0, new Dictionary<string, object>())
        { 
        }

        /// <summary>
        /// reads the Settings
        /// </summary>
        /// <param name="bus">Bus</param>
        public override void readSettings(GarvizaProtocoll bus)
        {
            Byte[] buffer;
            // This one character list is shared by all five unit-name vars below.
            List<char> unitNameChars = new List<char>("1234567890AbcCdEFGhHJLnoprstuUZ%°-` ".ToCharArray());

            //Temperatur Intervall
            buffer = bus.F100(address, 2);
            // Uses byte 4 of block 2.
            Vars.Add("temperaturMeasureIntervall", new FByte(this, buffer, 2, 4, SecurityLevel.Admin, SecurityLevel.Normal));

            //Type
            buffer = bus.F100(address, 3);
            // Block 3 has the same layout as in TDCX. The second security level is Normal here,
            // except for overSamplingRatio, which keeps Admin for both.
            vars.Add("tCompP1Channel", new F100Nibble(this, buffer[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("tCompP2Channel", new F100Nibble(this, buffer[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("adaptiveFilter", new F100Boolean(this, buffer, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, buffer, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("overSamplingRatio", new F100MaskedByte(this, buffer, 3, 2, 0x1c, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("samplePerAverage", new F100MaskedByte(this, buffer, 3, 2, 0x60,SecurityLevel.Admin, SecurityLevel.Normal));

            //user-Einheit
            if (deviceGroup != 5)
            {
                // Unit names 1 to 5 come from blocks 9 to 13 in turn, and all use the same
                // arguments 0, 3 and 32.
                buffer = bus.F100(address, 9);
                vars.Add("unitName1", new F100String(this, buffer, 9, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
                buffer = bus.F100(address, 10);
                vars.Add("unitName2", new F100String(this, buffer, 10, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
                buffer = bus.F100(address, 11);
                vars.Add("unitName3", new F100String(this, buffer, 11, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
                buffer = bus.F100(address, 12);
                vars.Add("unitName4", new F100String(this, buffer, 12, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
                buffer = bus.F100(address, 13);
                vars.Add("unitName5", new F100String(this, buffer, 13, 0, 3, 32, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));
            }

            //Lock
            buffer = bus.F100(address, 15);
            // Registers the "lock" group before the eight lock flags that follow.
            this.varGroups.Add("lock");
            // All eight flags share byte 0 of block 15 and take arguments 0 to 7 in the order
            // listed.
            vars.Add("lockFunctionOff", new F100Boolean(this, buffer, 15, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMax", new F100Boolean(this, buffer, 15, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMin", new F100Boolean(this, buffer, 15, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionReset", new F100Boolean(this, buffer, 15, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMano", new F100Boolean(this, buffer, 15, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroSet", new F100Boolean(this, buffer, 15, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroRes", new F100Boolean(this, buffer, 15, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionCont", new F100Boolean(this, buffer, 15, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));

            //deviceTyp
            buffer = bus.F100(address, 16);
            vars.Add("deviceTyp", new FByte(this, buffer, 16, 0, SecurityLevel.Admin, SecurityLevel.Normal));

            //startupUnit
            buffer = bus.F100(address, 17);
            // Block 17 packs several values: startupUnit from byte 0, five unit lock flags from
            // byte 1 with arguments 0 to 4, and powerDown from byte 4.
            vars.Add("startupUnit", new FByte(this, buffer, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser1", new F100Boolean(this, buffer, 17, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser2", new F100Boolean(this, buffer, 17, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser3", new F100Boolean(this, buffer, 17, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser4", new F100Boolean(this, buffer, 17, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser5", new F100Boolean(this, buffer, 17, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("powerDown", new FByte(this, buffer, 17, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            //resolution
            vars.Add("resolution", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));

            //customUnitFac
            if (deviceGroup != 5)
            {
                // customUnitFacN uses F30 index 111 + N, giving 112 to 116.
                vars.Add("customUnitFac1", new F30Double(this, 112, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac2", new F30Double(this, 113, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac3", new F30Double(this, 114, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac4", new F30Double(this, 115, SecurityLevel.Normal, SecurityLevel.Normal));
                vars.Add("customUnitFac5", new F30Double(this, 116, SecurityLevel.Normal, SecurityLevel.Normal));
            }

            //Kanalwerte
            try
            {
                // P1 uses 64 and 65 for calibration offset and gain at Professional level, and
                // FZero at 52 with arguments 0 and 1. A missing P1 throws on the indexer, so all
                // three are skipped while P2 is still handled.
                channels["P1"].Vars.Add("calibrationOffset", new F30Double(this, 64, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("offset", new FZero(this, 52, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            try
            {
                // P2 follows P1 one step along: 66, 67, and FZero at 53 with arguments 2 and 3.
                channels["P2"].Vars.Add("calibrationOffset", new F30Double(this, 66, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("offset", new FZero(this, 53, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
        }

        /// <summary>
        /// reads the current Configuration
        /// </summary>
        /// <param name="bus">Bus</param>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            PChannel minMaxChannel;
            //P1 Min
            minMaxChannel = new PChannel(this);
            // An existing channel with the same Name is replaced, so repeated calls leave one
            // entry each for numbers 6 and 7.
            minMaxChannel.Number = 6;
            if (channels.ContainsKey(minMaxChannel.Name)) channels[minMaxChannel.Name] = minMaxChannel;
            else channels.Add(minMaxChannel.Name, minMaxChannel);
            //P1 Max
            minMaxChannel = new PChannel(this);
            minMaxChannel.Number = 7;
            if (channels.ContainsKey(minMaxChannel.Name)) channels[minMaxChannel.Name] = minMaxChannel;
            else channels.Add(minMaxChannel.Name, minMaxChannel);

            //Temp-Kompensationsparameter
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            // These are the same five compensation vars and indexes as in TDCX, and generateHash
            // reads them in the same order.
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));
        }

        /// <summary>
        /// creates a Hash from Sensor-Datas
        /// </summary>
        /// <returns></returns>
        protected override string generateHash()
        {
            try
            {
                // The seed and digest match those in TDCX, so the same compensation values give
                // the same hash on either device.
                string hashseed = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() + vars["abdt"].ToString();
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(hashseed))).Replace(" ", ""); 
            }
            catch (Exception) { }
            // Any exception, such as a var lookup before readConfiguration has run, ends here with
            // an empty string.
            return "";
        }

        /// <summary>
        /// Maps a control byte to a temperature channel: 0 to T, 1 to TOB1, 2 to TOB2. Any other
        /// value, or a mapped channel that is not present, gives null, so callers must check for
        /// it.
        /// </summary>
        public Channel tcCtrlToChannel(byte tc_ctrl)
        {
            try
            {
                switch (tc_ctrl)
                {
                    case 0:
                        return channels["T"];
                    case 1:
                        return channels["TOB1"];
                    case 2:
                        return channels["TOB2"];
                    default:
                        return null;
                }
            }
            catch (KeyNotFoundException) { }
            return null;
        }

        /// <summary>
        /// The reverse of strToDeviceType for 0 and 1; any other byte, such as 2, throws
        /// InvalidValueException with a message ending in ": 2".
        /// </summary>
        public static String deviceTypeToStr(byte deviceType)
        {
            switch (deviceType)
            {
                case 0:
                    return "bar";
                case 1:
                    return "°C";
                default:
                    throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + deviceType);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "bar" gives 0 and "°C" gives 1, while "Bar" or "
        /// bar" throws.
        /// </summary>
        public static byte strToDeviceType(String str)
        {
            switch (str)
            {
                case "bar":
                    return 0;
                case "°C":
                    return 1;
                default:
                    throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + str);
            }
        }
    }
}
