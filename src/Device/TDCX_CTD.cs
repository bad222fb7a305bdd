/*
 * Describes one transmitter model: it sets its type text and tick interval, registers its settings
 * and configuration variables, and reshapes the channel set. readSettings fetches one F100
 * response from the bus and builds six variables over it, then adds twelve custom values and gain
 * and offset variables for channels P1 and P2 when they exist. readConfiguration adds five
 * configuration values and, when channels P2 and TOB2 both exist, puts a new P1-P2 channel before
 * the others. generateHash digests those five values, so it gives a real result only after
 * readConfiguration has run.
 */
using System;


using System.Collections.Generic;
using Garviza.Util;
using System.Security.Cryptography;
using Garviza.Communication;




namespace Garviza.Device
{

    public class TDCX_CTD : Transmitter
    {

        #region constructors
        /// <summary>
        /// Identification numbers and comConfig go unchanged to the base; this type only fixes its
        /// type text, a tic interval of 1 and an empty startup unit list.
        /// </summary>
        public TDCX_CTD(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            this.type = "DCX-CTD";
            this.tempIntervalTic = 1;
            this.startupUnits = new List<string>();
        }

        /// <summary>
        /// Gives a device whose four identification numbers are all zero and whose communication
        /// configuration is empty.
        /// </summary>
        public TDCX_CTD()
            : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }
        #endregion

        #region read parameters

        public override void readSettings(GarvizaProtocoll bus)
        {

            // A single bus request with argument 3 serves all six variables below; each takes its
            // data from this one response.
            byte[] f100getFilter_asw_ossr_spa = bus.F100(this.address, 3);
            this.vars.Add("tCompP1Channel", new F100Nibble(this, f100getFilter_asw_ossr_spa[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Admin));
            // Both nibble variables read byte 1 of the response and differ only in their boolean
            // flag.
            this.vars.Add("tCompP2Channel", new F100Nibble(this,
                                                             f100getFilter_asw_ossr_spa[1], 3, 1, true, SecurityLevel.Admin, SecurityLevel.Admin));
            // The four variables below share the arguments 3 and 2 and differ in the last value: 0
            // and 1 for the booleans, and the masks 0x1C (bits 2 to 4) and 0x60 (bits 5 and 6),
            // which do not overlap.
            this.vars.Add("adaptiveFilter", new F100Boolean(this, f100getFilter_asw_ossr_spa, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Admin));
            this.vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, f100getFilter_asw_ossr_spa, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Admin));     
            this.vars.Add("overSamplingRatio", new F100MaskedByte(this, f100getFilter_asw_ossr_spa, 3, 2, (byte)0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            this.vars.Add("samplePerAverage", new F100MaskedByte(this, f100getFilter_asw_ossr_spa, 3, 2, (byte)0x60, SecurityLevel.Admin, SecurityLevel.Admin));


            // The twelve custom values sit at consecutive numbers, customValueN at N + 99, so they
            // run from 100 to 111, all at Normal level.
            this.vars.Add("customValue1", new F30Double(this, 100, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue2", new F30Double(this, 101, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue3", new F30Double(this, 102, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue4", new F30Double(this, 103, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue5", new F30Double(this, 104, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue6", new F30Double(this, 105, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue7", new F30Double(this, 106, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue8", new F30Double(this, 107, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue9", new F30Double(this, 108, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue10", new F30Double(this, 109, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue11", new F30Double(this, 110, SecurityLevel.Normal, SecurityLevel.Normal));
            this.vars.Add("customValue12", new F30Double(this, 111, SecurityLevel.Normal, SecurityLevel.Normal));

            // If channel P1 does not exist, the indexer raises KeyNotFoundException, which is
            // swallowed, so the device simply has no P1 gain or offset.
            try
            {
                this.channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Normal, SecurityLevel.Normal));
                this.channels["P1"].Vars.Add("offset", new FZero(this, 64, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }


            try
            {
                // P2 uses 66 for offset and 67 for gain, the reverse of P1's pair at 64 for offset
                // and 65 for gain; its FZero arguments 2 and 3 also differ from P1's 0 and 1.
                this.channels["P2"].Vars.Add("offset", new FZero(this, 66, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
                this.channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }


        }


        public override void readConfiguration(GarvizaProtocoll bus)
        {


            // These five values are the input to generateHash; renaming or removing one of them
            // makes that method return an empty string.
            this.vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            this.vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));

            //p1-p2channel
            if (channels.ContainsKey("P2") && channels.ContainsKey("TOB2"))
            {
                // The guard keeps repeated calls from adding a second P1-P2 name; key 0 matches
                // the Number given to the new channel below.
                if (!this.alternativeChannelNames.ContainsValue("P1-P2"))
                {
                    this.alternativeChannelNames.Add(0, "P1-P2");
                }

                //add P1-P2 Channel on first position
                Dictionary<string, Channel> newChannels = new Dictionary<string, Channel>();
                //Add P1-P2 Channel
                try
                {
                    // The new channel is inserted before any existing one is copied over, which is
                    // what gives it the first position.
                    PChannel p1p2 = new PChannel(this);

                    p1p2.Number = 0;
                    if (newChannels.ContainsKey(p1p2.Name))
                    {
                        newChannels[p1p2.Name] = p1p2;
                    }
                    else
                    {
                        newChannels.Add(p1p2.Name, p1p2);
                    }

                }
                catch (Exception e)
                {
                    // On failure the error is logged and the rebuild goes on, so the channel set
                    // stays as it was, without a P1-P2 channel.
                    this.log.log(LogLevel.error, "Error adding channel 0:" + e.GetType().ToString() + "->" + e.Message);
                }

                //Append all other channels
                foreach (Channel oldChannel in this.channels.Values)
                {
                    newChannels.Add(oldChannel.Name, oldChannel);
                }

                //Save new channels dictionary
                this.channels.Clear();
                // channels is cleared and refilled rather than replaced, so the same dictionary
                // object ends up holding the new order.
                foreach (Channel newChannel in newChannels.Values)
                {
                    this.channels.Add(newChannel.Name, newChannel);
                } 
            }                  

        }

        /// <summary>
        /// Concatenates the text of the five configuration values, hashes its ASCII bytes with MD5
        /// and drops any spaces from KUtil's text form of the digest.
        /// </summary>
        protected override string generateHash()
        {

            try
            {
                string text = this.vars["P1D_C"].ToString() + this.vars["P1C_C"].ToString() + this.vars["P1B_D"].ToString() + this.vars["P1B_C"].ToString() + this.vars["abdt"].ToString();

                return KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.ASCII.GetBytes(text))).Replace(" ", "");
            }
            catch (Exception ) { }

            // Reached whenever a step fails, for example when readConfiguration has not run yet
            // and a key is missing; callers then get an empty string instead of an exception.
            return "";

        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
        }

        #endregion
    }
}
