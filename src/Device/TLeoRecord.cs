/*
 * Describes one transmitter type. The constructor sets its fixed properties. readSettings and
 * readConfiguration register device variables read over the bus, and generateHash reduces five of
 * them to a configuration fingerprint. Channels 6 and 7 and their display names exist only when
 * device year is 6 and week is 52. init keeps the names in line with that rule and runs again
 * after XML deserialisation. generateHash needs readConfiguration to have registered its five
 * variables first, or it returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Garviza.Util;
using Garviza.Communication;

namespace Garviza.Device
{
    public class TLeoRecord : Transmitter
    {
        #region"constructor"
        /// <summary>
        /// new TLeoRecord
        /// </summary>
        /// <param name="dYear">device year</param>
        /// <param name="dWeek">device week</param>
        /// <param name="dClass">device class</param>
        /// <param name="dGroup">device group</param>
        /// <param name="comConfig">configuration to communicate with device</param>
        public TLeoRecord(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "Leo Record";
            // nach einem Wechsel der Temparaturmessintervalle, kann es (je nach Auswertungsfunktion) mehrere zehntel Sekunden dauern,
            //bis sich der Wert am Ausgang stablisiert hat
            tempIntervalTic = 1.0;
            // The list is left empty, so this type offers no startup units.
            startupUnits = new List<string>();
            // With the parameterless constructor, year and week are 0 here, so init adds no names.
            // finishXmlDeserialisation calls it again later.
            init();
        }
        /// <summary>
        /// new TLeoRecord without paramaters
        /// for example on deserialisation 
        /// </summary>
        public TLeoRecord()
            : this(0, 0, 0, 0, new Dictionary<string, object>{})
        {
        }
        /// <summary>
        /// nach der Deserialisation etwas Arbeit verrichten.
        /// </summary>
        private void init()
        {
            //alternative Namen der Kanäle neu setzen
            alternativeChannelNames.Clear();
            // Clearing first lets init run repeatedly without leaving names from an earlier run.
            // When the 6/52 condition is false, the names end up empty.
            if (deviceYear == 6 && deviceWeek == 52)
            {
                if (!alternativeChannelNames.ContainsValue("P1 Min"))
                    alternativeChannelNames.Add((byte)6, "P1 Min");
                if (!alternativeChannelNames.ContainsValue("P1 Max"))
                    alternativeChannelNames.Add((byte)7, "P1 Max");
            }
        }
        #endregion
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] buff;

            // A single F100 request for block 0x03 feeds every variable before the F30 ones.
            // buff[1] holds both temperature-compensation channel nibbles, told apart by the
            // boolean argument. Byte 2 packs four settings: bit 0 is the adaptive filter, bit 1
            // the temperature low pass, mask 0x1C (bits 2 to 4) the oversampling and mask 0x60
            // (bits 5 and 6) the samples per average. Bit 7 is not mapped.
            buff = bus.F100(address, 0x03);
            vars.Add("tCompP1Channel", new F100Nibble(this, buff[1], 0x03, 1, false, SecurityLevel.Admin, SecurityLevel.Professional));
            vars.Add("tCompP2Channel", new F100Nibble(this, buff[1], 0x03, 1, true, SecurityLevel.Admin, SecurityLevel.Professional));

            //Filterkoeffizient
            vars.Add("adaptiveFilter", new F100Boolean(this, buff, 0x03, 0x02, 0, SecurityLevel.Admin, SecurityLevel.Professional));
            //Temperaturtiefpass
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, buff, 0x03, 0x02, 1, SecurityLevel.Admin, SecurityLevel.Professional));
            //Oversampling
            vars.Add("overSamplingRatio", new F100MaskedByte(this, buff, 0x03, 0x02, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            //Samples per Average
            vars.Add("samplePerAverage", new F100MaskedByte(this, buff, 0x03, 0x02, 0x60, SecurityLevel.Admin, SecurityLevel.Professional));

            // Twelve user values sit at consecutive F30 addresses 0x64 to 0x6f. Each gets an
            // address instead of a buffer.
            vars.Add("customValue1", new F30Double(this, 0x64, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue2", new F30Double(this, 0x65, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue3", new F30Double(this, 0x66, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue4", new F30Double(this, 0x67, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue5", new F30Double(this, 0x68, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue6", new F30Double(this, 0x69, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue7", new F30Double(this, 0x6a, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue8", new F30Double(this, 0x6b, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue9", new F30Double(this, 0x6c, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue10", new F30Double(this, 0x6d, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue11", new F30Double(this, 0x6e, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue12", new F30Double(this, 0x6f, SecurityLevel.Normal, SecurityLevel.Normal));
            // If P1 is missing, KeyNotFoundException is thrown on the first lookup, before any
            // Add. It is ignored, so the P2 block still runs. The gain address 65 equals 0x41, the
            // first number passed to FZero.
            try
            {
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P1"].Vars.Add("offset", new FZero(this, 0x41, 0x00, 0x01, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            { }
            // P2 is handled independently of P1. Its gain address 67 is 0x43, while FZero gets
            // 0x42.
            try
            {
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P2"].Vars.Add("offset", new FZero(this, 0x42, 0x02, 0x03, true, SecurityLevel.Normal, SecurityLevel.Normal));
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
            //channels 6+7 P1 possible but not man(d)atory
            //prevent exceptions if config is leo record 6-52-?-?
            channels.Remove(Channel.channelNrToStr(6, this));
            channels.Remove(Channel.channelNrToStr(7, this));
            // Both channels were removed above for every device. So the Add calls below never meet
            // an existing key, and other year/week combinations end up with neither channel.
            if (deviceYear == 6 && deviceWeek == 52)
            {
                PChannel ch = new PChannel(this);
                // Number is set before Name is read as the dictionary key.
                ch.Number = 6;
                channels.Add(ch.Name, ch);
                ch = new PChannel(this);
                ch.Number = 7;
                channels.Add(ch.Name, ch);
            }

            // These five variables are exactly the inputs of generateHash.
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
                // The concatenation order is fixed, and reordering changes the hash. A missing key
                // throws KeyNotFoundException, and a variable still using the base TVar.ToString
                // throws InvalidCastException. Both end in the catch below.
                string str = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() + vars["abdt"].ToString();
                
                // ASCII encoding turns any non-ASCII character into '?' before hashing. The MD5
                // digest is formatted by KUtil.ArrayToString and its spaces are removed.
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(str))).Replace(" ", "");
            }
            catch (System.Exception ex)
            { }
            // The result is empty when any input variable was missing or failed to format.
            return "";
        }
        public override void finishXmlDeserialisation()
        {
            // The base deserialisation steps finish first, so init then sees the year and week the
            // object holds at this point.
            base.finishXmlDeserialisation();
            init();
        }
    }
}
