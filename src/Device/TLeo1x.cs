/*
 * Extends Transmitter with the variables and extra channels of one device model, built from
 * numbered register blocks read over a GarvizaProtocoll bus. readConfiguration adds channels 6 and
 * 7 as PChannels and registers five variables whose string forms generateHash joins and
 * MD5-hashes. Until those five exist, generateHash returns "". readSettings fetches F100 blocks
 * one at a time, wraps bytes of each block in typed variables, and attaches per-channel variables
 * to P1, P2, 6 and 7, skipping any channel not present at that time. tcCtrlToChannel and the two
 * static methods map raw bytes to channels or unit labels.
 */
using System;
using System.Collections.Generic;
using Garviza.Util;
using Garviza.Communication;
using System.Text;
using System.Security.Cryptography;

namespace Garviza.Device
{
    public class TLeo1x : Transmitter
    {
        public TLeo1x(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "LEO 1x";
            tempIntervalTic = 0.5;
            // Only the value is checked, so a later run of this constructor against the same
            // dictionary does not add the name twice, but if key 6 already held a different name,
            // Add would throw ArgumentException.
            if (!alternativeChannelNames.ContainsValue("P1 Min"))
            {
                alternativeChannelNames.Add(6, "P1 Min");
            }

            if (!alternativeChannelNames.ContainsValue("P1 Max"))
            {
                alternativeChannelNames.Add(7, "P1 Max");
            }
        }

        /// <summary>
        /// Delegates with zero identification values and an empty communication config.
        /// </summary>
        public TLeo1x()
            : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// Each block is fetched by bus.F100 with this transmitter's address and the block number,
        /// and the third constructor argument of every F100-based variable repeats that block
        /// number. Bus failures are not caught here and end the read partway.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] data;
            // All five unit-name variables receive this same list, so they share one character
            // table.
            List<Char> unitNameChars = new List<char>
                (
                new char[]
                {
                    '1',
                    '2',
                    '3',
                    '4',
                    '5',
                    '6',
                    '7',
                    '8',
                    '9',
                    '0',
                    'A',
                    'b',
                    'c',
                    'C',
                    'd',
                    'E',
                    'F',
                    'G',
                    'h',
                    'H',
                    'J',
                    'L',
                    'n',
                    'o',
                    'p',
                    'r',
                    's',
                    't',
                    'u',
                    'U',
                    'Z',
                    '%',
                    '°',
                    '-',
                    '`',
                    ' ',
                });

            data = bus.F100(address, 2);
            Vars.Add("temperaturMeasureIntervall", new FByte(this, data, 2, 4, SecurityLevel.Admin, SecurityLevel.Normal));

            data = bus.F100(address, 3);
            // Unlike the other F100 variables, the nibble variable gets only the single byte
            // data[1] instead of the whole block array.
            vars.Add("tCompP1Channel", new F100Nibble(this, data[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));

            data = bus.F100(address, 9);
            // Blocks 9 to 13 each yield one unit name, built with identical arguments apart from
            // the block number.
            vars.Add("unitName1", new F100String(this, data, 9, 0, 3, 0xFF, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 10);
            vars.Add("unitName2", new F100String(this, data, 10, 0, 3, 0xFF, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 11);
            vars.Add("unitName3", new F100String(this, data, 11, 0, 3, 0xFF, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 12);
            vars.Add("unitName4", new F100String(this, data, 12, 0, 3, 0xFF, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 13);
            vars.Add("unitName5", new F100String(this, data, 13, 0, 3, 0xFF, unitNameChars, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 15);
            // The eight lock flags below all come from block 15, differing only in the last
            // argument, 0 to 7.
            varGroups.Add("lock");
            vars.Add("lockFunctionMin", new F100Boolean(this, data, 15, 0, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionReset", new F100Boolean(this, data, 15, 0, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionOff", new F100Boolean(this, data, 15, 0, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionMano", new F100Boolean(this, data, 15, 0, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionPeak", new F100Boolean(this, data, 15, 0, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroSet", new F100Boolean(this, data, 15, 0, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroRes", new F100Boolean(this, data, 15, 0, 6, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockFunctionCont", new F100Boolean(this, data, 15, 0, 7, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 16);
            vars.Add("deviceTyp", new FByte(this, data, 16, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            data = bus.F100(address, 17);
            // Block 17 carries several variables: startupUnit and powerDown as bytes, and seven
            // lock-unit flags that differ only in their last argument, 0 to 6.
            vars.Add("startupUnit", new FByte(this, data, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitBar", new F100Boolean(this, data, 17, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitmBar", new F100Boolean(this, data, 17, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitKPa", new F100Boolean(this, data, 17, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitMPa", new F100Boolean(this, data, 17, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitPSI", new F100Boolean(this, data, 17, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser", new F100Boolean(this, data, 17, 1, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitkpcm2", new F100Boolean(this, data, 17, 1, 6, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("powerDown", new FByte(this, data, 17, 4, SecurityLevel.Normal, SecurityLevel.Normal));

            // These variables are built from a number alone, and no block data is fetched for them
            // here.
            vars.Add("resolution", new F30Double(this, 0x5C, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac1", new F30Double(this, 0x70, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac2", new F30Double(this, 0x71, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac3", new F30Double(this, 0x72, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac4", new F30Double(this, 0x73, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac5", new F30Double(this, 0x74, SecurityLevel.Normal, SecurityLevel.Normal));

            // If channel P1 is missing, the indexer throws KeyNotFoundException before any Add
            // runs, so nothing is attached and reading continues. Other exceptions, such as a
            // duplicate key from Vars.Add, are not caught.
            try
            {
                channels["P1"].Vars.Add("calibrationOffset", new F30Double(this, 0x40, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("gain", new F30Double(this, 0x41, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P1"].Vars.Add("offset", new FZero(this, 0x34, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {
            }

            try
            {
                // Mirrors the P1 block with the next numbers (0x42, 0x43, 0x35) and FZero
                // arguments 2 and 3 instead of 0 and 1.
                channels["P2"].Vars.Add("calibrationOffset", new F30Double(this, 0x42, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("gain", new F30Double(this, 0x43, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["P2"].Vars.Add("offset", new FZero(this, 0x35, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {
            }

            try
            {
                // channelNrToStr turns number 6 into the key the channel is stored under. The
                // lookup succeeds only if readConfiguration has already added the channel.
                channels[Channel.channelNrToStr(6, this)].Vars.Add("minValue", new F30Double(this, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
                channels[Channel.channelNrToStr(6, this)].Vars.Add("maxValue", new F30Double(this, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {
            }

            try
            {
                // Channel 7 gets variables with the same numbers, 0x50 and 0x51, as channel 6.
                channels[Channel.channelNrToStr(7, this)].Vars.Add("minValue", new F30Double(this, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
                channels[Channel.channelNrToStr(7, this)].Vars.Add("maxValue", new F30Double(this, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Builds channels 6 and 7 first, then registers the five variables generateHash relies on.
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            PChannel c;
            try
            {
                // Number is set in the initializer, so c.Name is read only after the number is
                // assigned and can serve as the dictionary key.
                c = new PChannel(this)
                {
                    Number = 6,
                };
                // Replacing an existing entry instead of calling Add keeps one channel per name
                // and avoids an ArgumentException when the channel already exists.
                if (channels.ContainsKey(c.Name))
                    channels[c.Name] = c;
                else
                    channels.Add(c.Name, c);
            }
            catch (Exception e)
            {
                // Any failure is logged with its exception type and message, and building channel
                // 7 still goes ahead.
                log.log(LogLevel.error, "Error adding channel 6:" + e.GetType().ToString() + "->" + e.Message);
            }

            try
            {
                c = new PChannel(this)
                {
                    Number = 7,
                };
                if (channels.ContainsKey(c.Name))
                    channels[c.Name] = c;
                else
                    channels.Add(c.Name, c);
            }
            catch (Exception e)
            {
                log.log(LogLevel.error, "Error adding channel 7:" + e.GetType().ToString() + "->" + e.Message);
            }

            // vars.Add throws on a duplicate key, so a second call on the same instance stops at
            // this line with an ArgumentException.
            vars.Add("P1D_C", new F30Double(this, 0x15, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 0x19, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 0x1C, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 0x1D, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Normal));
        }

        /// <summary>
        /// Joins the ToString output of P1D_C, P1C_C, P1B_D, P1B_C and abdt in that fixed order,
        /// encodes it as ASCII (non-ASCII characters become '?'), and hashes the bytes with MD5
        /// into a 16-byte digest. The spaces in KUtil.ArrayToString's text are removed. Any
        /// exception, for example a missing key before readConfiguration has run, yields "".
        /// </summary>
        protected override string generateHash()
        {
            try
            {
                var str = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() +
                          vars["abdt"].ToString();
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(str))).Replace(" ", "");
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Maps 0 to "T", 1 to "TOB1" and 2 to "TOB2". Any other byte, or a mapped channel that is
        /// not in channels, returns null.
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
                }
            }
            catch (KeyNotFoundException)
            {
            }

            return null;
        }

        /// <summary>
        /// Maps 0 to "bar" and 1 to "°C". Any other byte throws InvalidValueException with the
        /// translated message and the value appended, e.g. 5 gives the message followed by ": 5".
        /// </summary>
        public static string deviceTypeToStr(byte deviceType)
        {
            switch (deviceType)
            {
                case 0: return "bar";
                case 1: return "°C";
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + deviceType);
        }

        /// <summary>
        /// Inverse of deviceTypeToStr: "bar" gives 0 and "°C" gives 1. The match is exact and
        /// case-sensitive, so "Bar" throws InvalidValueException.
        /// </summary>
        public static byte strToDeviceType(string str)
        {
            switch (str)
            {
                case "bar": return 0;
                case "°C": return 1;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + str);
        }
    }
}
