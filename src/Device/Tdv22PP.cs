/*
 * Describes one pressure transmitter type built on Transmitter. The constructor sets the type
 * label and the temperature tick, and registers the display names "P1 Min" and "P1 Max" for
 * channel numbers 6 and 7. readConfiguration adds two switch channels, one analog channel and the
 * two pseudo-channels, and registers five F30Double parameters. readSettings reads parameter
 * blocks over the bus with F100 and F106 and wraps the returned bytes as device variables and
 * per-channel variables. generateHash turns the five configuration parameters into an MD5 hex
 * string, returning an empty string if any of them is missing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Communication;
using Garviza.Util;
using Garviza.Device;
using System.Security.Cryptography;

namespace Garviza.Device
{
    public class Tdv22PP : Transmitter     
    {
     public Tdv22PP(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            // These values override whatever the base constructor set for the type label and the
            // temperature interval step.
            type = "dV-2 PP";
            tempIntervalTic = 0.5;
            // The check is on the name, not the number, so an entry is added only when no number
            // already maps to "P1 Min".
            if (!alternativeChannelNames.ContainsValue("P1 Min"))
                alternativeChannelNames.Add(6, "P1 Min");
            if (!alternativeChannelNames.ContainsValue("P1 Max"))
                alternativeChannelNames.Add(7, "P1 Max");
        }

        /// <summary>
        /// Builds a device with all identification numbers zero and an empty communication
        /// configuration.
        /// </summary>
        public Tdv22PP() : this(0, 0, 0, 0, new Dictionary<string, object>()) { }

        public override void readSettings(GarvizaProtocoll bus)
        {
            // retV is reused for every block read. Each variable gets the block's bytes together
            // with the same block number, so the number passed must match the block read just
            // before.
            byte[] retV = bus.F100(address, 2);
            Vars.Add("temperaturMeasureIntervall", new FByte(this, retV, 2, 4, SecurityLevel.Admin, SecurityLevel.Normal));

            retV = bus.F100(address, 3);
            // All four variables come from byte 4 of block 3. The two booleans take single bits,
            // and the masks 0x1C (bits 2–4) and 0x60 (bits 5–6) select bit fields of the same
            // byte.
            vars.Add("adaptiveFilter", new F100Boolean(this, retV, 3, 4, 0, SecurityLevel.Admin, SecurityLevel.Professional));
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, retV, 3, 4, 1, SecurityLevel.Admin, SecurityLevel.Professional));
            vars.Add("overSamplingRatio", new F100MaskedByte(this, retV, 3, 4, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("samplePerAverage", new F100MaskedByte(this, retV, 3, 4, 0x60, SecurityLevel.Admin, SecurityLevel.Professional));

            retV = bus.F100(address, 17);
            vars.Add("startupUnit", new FByte(this, retV, 17, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            // Pressure-Switch
            retV = bus.F106(address, 0);
            // For F106 blocks the FByte overload with a leading 106 is used, in place of the form
            // used for F100 blocks.
            vars.Add("pSwitchEnableWrite", new FByte(106, this, retV, 0, 3, SecurityLevel.Normal, SecurityLevel.Normal));

            retV = bus.F106(address, 1);
            vars.Add("pSwitchGroup", new FByte(106, this, retV, 1, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("pSwitchClass", new FByte(106, this, retV, 1, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("pSwitchYear", new FByte(106, this, retV, 1, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("pSwitchWeek", new FByte(106, this, retV, 1, 3, SecurityLevel.Normal, SecurityLevel.Normal));

            retV = bus.F106(address, 2);
            // The 32-bit serial number is assembled from byte positions 0 to 3 of F106 block 2.
            vars.Add("pSwitchSN", new FuInt32(106, this, retV, 2, 0, 1, 2, 3, SecurityLevel.Normal, SecurityLevel.Normal));

            retV = bus.F106(address, 4);
            vars.Add("pSwitchAnzByte", new FByte(106, this, retV, 4, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            retV = bus.F106(address, 11);
            vars.Add("pSwitchWindowHysteris", new FByte(106, this, retV, 11, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            // No bus read comes before this line; the F30Double is built from a parameter number
            // alone.
            vars.Add("factorAdcBar", new F30Double(this, 82, SecurityLevel.Normal, SecurityLevel.Normal));

            // Each channel gets its own try block, so a channel missing from channels skips only
            // its own variables. The remaining blocks still run.
            try
            {
                channels["P1"].Vars.Add("offset", new F30Double(this, 64, SecurityLevel.Admin, SecurityLevel.Professional));
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Admin, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException)
            { }

            try
            {
                channels["P2"].Vars.Add("offset", new F30Double(this, 66, SecurityLevel.Admin, SecurityLevel.Professional));
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Admin, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException)
            { }

            try
            {
                // The lookup uses the literal "Analog 1", while readConfiguration stores the
                // analog channel under chA.Name. The two must match, or this whole block is
                // skipped.
                channels["Analog 1"].Vars.Add("offset", new F30Double(this, 54, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["Analog 1"].Vars.Add("gain", new F30Double(this, 55, SecurityLevel.Professional, SecurityLevel.Professional));
                channels["Analog 1"].Vars.Add("pressureMinSignal", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("pressureMaxSignal", new F30Double(this, 93, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("analogueMinSignal", new F30Double(this, 94, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("analogueMaxSignal", new F30Double(this, 95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            { }


            // If "Switch 1" is absent, the indexer throws before the bus read of F106 block 9.
            // That read then never happens.
            try
            {
                channels["Switch 1"].Vars.Add("switchLowerThreshold", new F30Double(this, 72, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].Vars.Add("switchUpperThreshold", new F30Double(this, 73, SecurityLevel.Normal, SecurityLevel.Normal));

                retV = bus.F106(address, 9);
                channels["Switch 1"].Vars.Add("openCloseConfig", new FByte(106, this, retV, 9, 0, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].Vars.Add("closeDelay", new FByte(106, this, retV, 9, 1, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].Vars.Add("openDelay", new FByte(106, this, retV, 9, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            { }

            try
            {
                channels["Switch 2"].Vars.Add("switchLowerThreshold", new F30Double(this, 78, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 2"].Vars.Add("switchUpperThreshold", new F30Double(this, 79, SecurityLevel.Normal, SecurityLevel.Normal));

                // Block 10 holds the same three byte fields for Switch 2 that block 9 holds for
                // Switch 1.
                retV = bus.F106(address, 10);
                channels["Switch 2"].Vars.Add("openCloseConfig", new FByte(106, this, retV, 10, 0, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 2"].Vars.Add("closeDelay", new FByte(106, this, retV, 10, 1, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 2"].Vars.Add("openDelay", new FByte(106, this, retV, 10, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {

            }
        }

        public override void readConfiguration(GarvizaProtocoll bus)
        {
            /* SW1 Schaltsignal */
            SChannel chSw = new SChannel(this);
            // The channel number is derived from its name, while the dictionary key is the literal
            // string used later by readSettings.
            chSw.Number = SChannel.ChannelNameToNr("Switch 1");
            channels.Add("Switch 1", chSw);

            /* SW2 Schaltsignal */
            chSw = new SChannel(this);
            chSw.Number = SChannel.ChannelNameToNr("Switch 2");
            channels.Add("Switch 2", chSw);

            /* AN1 Analogsignal */
            AChannel chA = new AChannel(this);
            chA.Number = AChannel.ChannelNameToNr("Analog 1");
            // Unlike the switch channels, the key here comes from the channel's Name property,
            // which depends on the number set just above.
            Channels.Add(chA.Name, chA);

            /* Pseudokanal 6 = P1 Min */
            PChannel chP = new PChannel(this);
            // Number 6 maps to "P1 Min" through the names registered in the constructor.
            // Replace-or-add means an existing entry with the same name is overwritten instead of
            // making Add throw on a duplicate key.
            chP.Number = 6;
            if (channels.ContainsKey(chP.Name))
            {
                channels[chP.Name] = chP;
            }
            else
            {
                channels.Add(chP.Name, chP);
            }

            /* Pseudokanal 7 = P1 Max */
            chP = new PChannel(this);
            chP.Number = 7;
            if (channels.ContainsKey(chP.Name))
            {
                channels[chP.Name] = chP;
            }
            else
            {
                channels.Add(chP.Name, chP);
            }

            // These five parameters are exactly the inputs to generateHash. Renaming or removing
            // one makes the hash fall back to an empty string.
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));

            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));
        }

     protected override string generateHash()
        {
            try
            {
                // The string values are concatenated without separators, in a fixed order.
                // Changing the order changes the hash.
                string data = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString()
                    + vars["P1B_C"].ToString() + vars["abdt"].ToString();
                // The MD5 digest is computed over the ASCII bytes. KUtil.ArrayToString formats it,
                // and all spaces are stripped from the result.
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(
                    Encoding.ASCII.GetBytes(data))).Replace(" ", "");
            }
            catch (Exception )
            {
                // Any failure, including a missing key in vars, yields an empty string rather than
                // an exception.
                return "";
            }
        }
    }
}
