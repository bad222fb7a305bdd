/*
 * Defines a transmitter device that sets its type text from the device group in the constructor,
 * then fills the vars and channels collections in two bus-driven steps. readSettings reads block 3
 * with bus.F100 and registers filter settings, twelve custom values, and gain and offset for P1
 * and P2 where those channels exist. readConfiguration adds five temperature-compensation vars
 * and, when both P2 and TOB2 exist, adds a channel numbered 0 ahead of the others. generateHash
 * digests those five vars, so it returns an empty string until readConfiguration has added them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// tDCX Base-Class
    /// 
    /// </summary>
    public class TDCX : Transmitter
    {
        /// <summary>
        /// Constructor with serial->date and device-configuration parameter
        /// </summary>
        /// <param name="dYear">year of construction</param>
        /// <param name="dWeek">week of construction</param>
        /// <param name="dClass">device class</param>
        /// <param name="dGroup">device group</param>
        /// <param name="comConfig">com-configuration</param>
        public TDCX(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            // Every device is "DCX 22" unless its group is 7; the default constructor passes group
            // 0 and so keeps "DCX 22".
            type = "DCX 22";
            if (dGroup == 7) type = "DCX 18 ECO";
            tempIntervalTic = 1.0;
            // startupUnits starts empty here, unlike TdV2, which fills it with five default names.
            startupUnits = new List<string>();

            calculations = new Dictionary<int, string>();
        }

        /// <summary>
        /// Standard-Contrcutor.
        /// </summary>
        public TDCX()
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

            //Type
            buffer = bus.F100(address, 3);
            // Both nibble vars are built from byte 1 of block 3 only, not from the whole buffer,
            // and differ only in their last boolean argument.
            vars.Add("tCompP1Channel", new F100Nibble(this, buffer[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("tCompP2Channel", new F100Nibble(this, buffer[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Admin));
            // These four vars all use byte 2 of block 3: the booleans take arguments 0 and 1, and
            // the masked values take 0x1c (bits 2 to 4) and 0x60 (bits 5 and 6), masks that share
            // no bit.
            vars.Add("adaptiveFilter", new F100Boolean(this, buffer, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, buffer, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("overSamplingRatio", new F100MaskedByte(this, buffer, 3, 2, 0x1c, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("samplePerAverage", new F100MaskedByte(this, buffer, 3, 2, 0x60, SecurityLevel.Admin, SecurityLevel.Admin));

            //Benutzereinheit
            vars.Add("customValue1", new F30Double(this, 100, SecurityLevel.Normal, SecurityLevel.Normal));
            // customValueN uses F30 index 99 + N, so customValue1 above is 100 and customValue12
            // is 111.
            vars.Add("customValue2", new F30Double(this, 101, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue3", new F30Double(this, 102, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue4", new F30Double(this, 103, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue5", new F30Double(this, 104, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue6", new F30Double(this, 105, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue7", new F30Double(this, 106, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue8", new F30Double(this, 107, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue9", new F30Double(this, 108, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue10", new F30Double(this, 109, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue11", new F30Double(this, 110, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue12", new F30Double(this, 111, SecurityLevel.Normal, SecurityLevel.Normal));

            //Kanalwerte
            try
            {
                // A missing P1 makes the indexer throw KeyNotFoundException before any Add, so
                // neither P1 var is added, and the catch lets the P2 block still run.
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P1"].Vars.Add("offset", new FZero(this, 64, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            try
            {
                // P2 adds offset before gain, the reverse of P1, but follows the same pairing:
                // offset 66 with FZero arguments 2 and 3, and gain 67, against 64, 0, 1 and 65 for
                // P1.
                channels["P2"].Vars.Add("offset", new FZero(this, 66, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
        }

        /// <summary>
        /// reads the current Configuration
        /// </summary>
        /// <param name="bus">Bus</param>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            //Temp-Kompensationsparameter
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            // The five compensation vars use indexes 21, 25, 28, 29 and 99; generateHash reads
            // exactly these names.
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));

            //Differenzkanal einfügen
            if (channels.ContainsKey("P2") && channels.ContainsKey("TOB2"))
            {
                // Having both P2 and TOB2 overrides the type set in the constructor.
                type = "DCX 22AA";
                // Key 0 matches the Number given to the new channel below; the name is added only
                // when no entry already carries this text.
                if (!alternativeChannelNames.ContainsValue("P1-P2")) alternativeChannelNames.Add(0, "P1-P2");
                // Channels are rebuilt through this temporary dictionary so the new channel is
                // added before every existing one.
                Dictionary<string, Channel> insertedChannels = new Dictionary<string, Channel>();
                try
                {
                    PChannel p1p2Channel = new PChannel(this);
                    p1p2Channel.Number = 0;
                    if (insertedChannels.ContainsKey(p1p2Channel.Name)) insertedChannels[p1p2Channel.Name] = p1p2Channel;
                    else insertedChannels.Add(p1p2Channel.Name, p1p2Channel);
                }
                catch (Exception e)
                {
                    // A failure is logged with its exception type and message, and the rebuild
                    // still runs with only the existing channels.
                    log.log(LogLevel.error, "Error adding channel 0:" + e.GetType().ToString() + "->" + e.Message);
                }
                foreach (Channel ch in channels.Values)
                {
                    insertedChannels.Add(ch.Name, ch);
                }
                // Clearing and re-adding keeps the same channels object instead of assigning a new
                // one.
                channels.Clear();
                foreach (Channel ch in insertedChannels.Values)
                {
                    channels.Add(ch.Name, ch);
                }
            }
        }

        /// <summary>
        /// creates a Hash from Sensor-Datas
        /// </summary>
        /// <returns></returns>
        protected override string generateHash()
        {
            try
            {
                // The five values are joined in a fixed order, so changing that order changes the
                // hash.
                string hashseed = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() + vars["abdt"].ToString();
                // The MD5 digest of the ASCII seed is formatted by KUtil.ArrayToString, and its
                // spaces are removed.
                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(hashseed))).Replace(" ", "");
            }
            catch (Exception) { }
            // Any exception, such as a lookup made before readConfiguration has run, ends here
            // with an empty string.
            return "";
        }
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
        }
    }
}
