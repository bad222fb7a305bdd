/*
 * Configures a LEO 1/2 transmitter on top of Transmitter. The constructor sets the type label, the
 * startup unit names and the display names for derived channels 6 and 7. readConfiguration creates
 * PChannel objects numbered 6 and 7 and registers five F30Double coefficients in vars.
 * readSettings reads rows 2 to 13 with bus.F100, wraps bytes of each response as typed variables,
 * and attaches further F30Double rows to whichever channels already exist. generateHash turns the
 * five coefficients into an MD5-based string, or an empty string if building it throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Util;
using Garviza.Communication;
using System.Security.Cryptography;


namespace Garviza.Device
{
    /// <summary>
    /// Transmitter configuration class for LEO 1/2
    /// </summary>
    public class TLeo12 : Transmitter
    {
        /// <summary>
        /// Constructor for Transmitter configuration class for LEO 1/2.
        /// </summary>
        /// <param name="dYear">Production year of the transmitter</param>
        /// <param name="dWeek">Production week of the transmitter</param>
        /// <param name="dClass">See class attribute</param>
        /// <param name="dGroup">Group iformation about the transmitter</param>
        /// <param name="comConfig">could be COM port configuration. should contain 1 index 
        /// “COM port” [<type String>]</param>
        public TLeo12(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, Object> comConfig) :
            base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            // The default label applies to every group other than 3, 4 and 6, which the switch
            // replaces with a named variant. Group 0, passed by the parameterless constructor,
            // keeps the default.
            type = "LEO 1/2";
            switch (dGroup)
            {
                case 3:
                    type = "Leo Torronix";
                    break;
                case 4:
                    type = "Leo Jalvovia";
                    break;
                case 6:
                    type = "Leo Melverio";
                    break;
            }

            tempIntervalTic = 1.0;

            // Replaces any list the base constructor may have set with seven entries, in the order
            // added below.
            startupUnits = new List<string>();

            // F94 to F97 
            startupUnits.Add("Bar");
            startupUnits.Add("mBar/hPa");
            startupUnits.Add("kPa");
            startupUnits.Add("MPa");
            startupUnits.Add("PSI");
            startupUnits.Add("-");
            startupUnits.Add("kp/cm2");

            // The check is by value, not by key: if "P1 Min" is already stored under any key,
            // nothing is added, so the name is never stored twice.
            if (!alternativeChannelNames.ContainsValue("P1 Min"))
                alternativeChannelNames.Add(6, "P1 Min");

            // Same value check for "P1 Max" under key 7.
            if (!alternativeChannelNames.ContainsValue("P1 Max"))
                alternativeChannelNames.Add(7, "P1 Max");
        }


        /// <summary>
        /// Constructor for empty Transmitter configuration instance
        /// </summary>
        public TLeo12() : this(0, 0, 0, 0, new Dictionary<string, object>()) { }


        /// <summary>
        /// Reads device rows one at a time with bus.F100(address, row), reusing the response
        /// variable for each row. Each wrapper gets the transmitter, the buffer, the row number and
        /// a byte position (F100Boolean also gets a bit index), plus two SecurityLevel values. Rows
        /// 112 to 116, 64, 65, 80 and 81 are passed to F30Double or FZero by row number only, with
        /// no buffer from this method.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] response;
            // Set of characters passed to every F100String for the unit names in rows 9 to 13.
            List<Char> charset = new List<Char>(new Char[] {'1','2','3','4','5','6','7','8','9','0','A','b','c','C','d','E','F','G','h','H','J','L','n','o','p','r','s','t','u','U','Z','%','°','-','`',' '});

            //Row 2 - C 31
            response = bus.F100(address, 2);

            // Bytes at positions 2 and 3 of the row 2 response.
            this.Vars.Add("temperaturMeasureIntervall", new FByte(this, response, 2, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            this.Vars.Add("cnt_Tcomp", new FByte(this, response, 2, 3, SecurityLevel.Admin, SecurityLevel.Normal));
           
            //Row 3 - C 39
            response = bus.F100(address, 3);

            // Unlike the other wrappers, F100Nibble receives only the single byte response[1], not
            // the whole buffer.
            vars.Add("tCompP1Channel", new F100Nibble(this, response[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));

            //Row 4 - C 47
            response = bus.F100(address, 4);

            // pScale is given positions 0 and 1 of row 4. batLow is byte 2 of the same response.
            vars.Add("pScale", new FuInt16(this, response, 4, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("batLow", new FByte(this, response, 4, 2, SecurityLevel.Admin, SecurityLevel.Normal));

            //Row5 - C 055h
            response = bus.F100(address, 5);
            
            // Registers the "lock" group name. The eight lockFunction flags that follow are bits 0
            // to 7 of byte 0 in row 5.
            varGroups.Add("lock");
            vars.Add("lockFunctionMin", new F100Boolean(this, response, 5, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionReset", new F100Boolean(this, response, 5, 0, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionOff", new F100Boolean(this, response, 5, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMano", new F100Boolean(this, response, 5, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionPeak", new F100Boolean(this, response, 5, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroSet", new F100Boolean(this, response, 5, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroRes", new F100Boolean(this, response, 5, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionCont", new F100Boolean(this, response, 5, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));

            // Registered as a group name only; no variable is read between it and the next bus
            // request.
            varGroups.Add("onOff");

            //Row 7 - C 0735h
            response = bus.F100(address, 7);

            // Row 7 holds the startup unit in byte 0 and the power-down value in byte 4. Seven
            // unit lock flags sit in bits 0 to 6 of byte 1, named in the same order as
            // startupUnits, with lockUnitUser at the position of the "-" entry. Both security
            // levels here are Normal.
            vars.Add("startupUnit", new FByte(this, response, 7, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("powerDown", new FByte(this, response, 7, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitBar", new F100Boolean(this, response, 7, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitmBar", new F100Boolean(this, response, 7, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitKPa", new F100Boolean(this, response, 7, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitMPa", new F100Boolean(this, response, 7, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitPSI", new F100Boolean(this, response, 7, 1, 4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitUser", new F100Boolean(this, response, 7, 1, 5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("lockUnitkpcm2", new F100Boolean(this, response, 7, 1, 6, SecurityLevel.Normal, SecurityLevel.Normal));

            //Row 9 - C 0A3h
            response = bus.F100(address, 9);
            // Rows 9 to 13 each hold one unit name, read from position 0 with the same arguments 3
            // and 255 and the shared charset. Each row needs its own F100 request.
            vars.Add("unitName1", new F100String(this, response, 9, 0, 3, 255, charset, SecurityLevel.Normal, SecurityLevel.Normal));
            //Row 10 - C 0A4h
            response = bus.F100(address, 10);
            vars.Add("unitName2", new F100String(this, response, 10, 0, 3, 255, charset, SecurityLevel.Normal, SecurityLevel.Normal));
            //Row 11 - C 0B3h
            response = bus.F100(address, 11);
            vars.Add("unitName3", new F100String(this, response, 11, 0, 3, 255, charset, SecurityLevel.Normal, SecurityLevel.Normal));
            //Row 12 - C 0B4h
            response = bus.F100(address, 12);
            vars.Add("unitName4", new F100String(this, response, 12, 0, 3, 255, charset, SecurityLevel.Normal, SecurityLevel.Normal));
            //Row 13 - C 0C3h
            response = bus.F100(address, 13);
            vars.Add("unitName5", new F100String(this, response, 13, 0, 3, 255, charset, SecurityLevel.Normal, SecurityLevel.Normal));


            //Row 112 to 116 - C 0Dh to 74h
            vars.Add("customUnitFac1", new F30Double(this, 112, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac2", new F30Double(this, 113, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac3", new F30Double(this, 114, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac4", new F30Double(this, 115, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customUnitFac5", new F30Double(this, 116, SecurityLevel.Normal, SecurityLevel.Normal));


            //Row 64
            try
            {
                // If no channel named "P1" is registered, this first lookup throws
                // KeyNotFoundException and none of the three P1 variables is added.
                channels["P1"].Vars.Add("calibrationOffset", new F30Double(this, 64, SecurityLevel.Professional, SecurityLevel.Professional));
            
                //Row 65
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Professional, SecurityLevel.Professional));
            
                //Row 52
                channels["P1"].Vars.Add("offset", new FZero(this, 52, 0,1,true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            
           
            //Row 80
            try
            {
                // The key comes from channelNrToStr(6, this). If no channel has that name, both
                // channel 6 variables are skipped without any log entry.
                channels[Channel.channelNrToStr(6, this)].Vars.Add("minValue", new F30Double(this, 80, SecurityLevel.Admin, SecurityLevel.Normal));
                //Row 81
                channels[Channel.channelNrToStr(6, this)].Vars.Add("maxValue", new F30Double(this, 81, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            // A separate try block, so a missing channel 6 does not stop channel 7. Channel 7
            // reads the same rows 80 and 81 as channel 6.
            try
            {
                channels[Channel.channelNrToStr(7, this)].Vars.Add("minValue", new F30Double(this, 80, SecurityLevel.Admin, SecurityLevel.Normal));
                //Row 81
                channels[Channel.channelNrToStr(7, this)].Vars.Add("maxValue", new F30Double(this, 81, SecurityLevel.Admin, SecurityLevel.Normal));

            }
            catch (KeyNotFoundException) { }
        }

        


        /// <summary>
        /// Builds the derived pressure channels 6 and 7 and registers the five coefficients that
        /// generateHash combines. Each channel is created in its own try block, so a failure on one
        /// is logged and the other is still attempted. The coefficient registrations are outside
        /// any try.
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            //Row 82, 83 (P1 Max, P1 Min)

            PChannel f30ChannelP1;
            try
            {
                // The new PChannel replaces any entry with the same Name, so variables an earlier
                // readSettings attached to the old object are no longer reachable through
                // channels.
                f30ChannelP1 = new PChannel(this);
                f30ChannelP1.Number =6;

                // Matched by Name: an existing entry is overwritten with the new object, otherwise
                // the channel is added.
                if (channels.ContainsKey(f30ChannelP1.Name))
                    channels[f30ChannelP1.Name] = f30ChannelP1;
                else
                    channels.Add(f30ChannelP1.Name, f30ChannelP1);
            }
            catch (Exception e)
            {
                // Only the exception type and message are logged; the method goes on to channel 7.
                log.log(LogLevel.error, "Error adding channel 6:" + e.GetType().ToString() + "->" + e.Message);
            }

            try
            {
                // The same local is reused for channel 7; the channel 6 object stays in channels.
                f30ChannelP1 = new PChannel(this);
                f30ChannelP1.Number = 7;

                if (channels.ContainsKey(f30ChannelP1.Name))
                    channels[f30ChannelP1.Name] = f30ChannelP1;
                else
                    channels.Add(f30ChannelP1.Name, f30ChannelP1);
            }
            catch (Exception e)
            {
                log.log(LogLevel.error, "Error adding channel 7:" + e.GetType().ToString() + "->" + e.Message);
            }


            //Row 21   C 15h
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            //Row 25   C 19h
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            //Row 28   C 1Ch
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            //Row 29   C 1Dh
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            //Row 99   C 34h
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));

        }

        /// <summary>
        /// Concatenates the ToString results of the five coefficients from readConfiguration in a
        /// fixed order and hashes the ASCII bytes with MD5. It returns KUtil.ArrayToString of the
        /// 16 digest bytes with every space removed.
        /// </summary>
        protected override string generateHash()
        {
            try
            {
                // Any change to the order or the text form of these values changes the hash.
                // Encoding.ASCII turns characters outside ASCII into '?' before hashing.
                string hashString = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() + vars["abdt"].ToString();
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(hashString))).Replace(" ", "");

            }
            catch (Exception)
            {

            }
            // Reached only after a caught exception, such as a failed lookup of one of the five
            // keys. Callers get an empty string instead of an exception.
            return "";
        }
    }
}
