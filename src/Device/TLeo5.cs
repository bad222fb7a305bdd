/*
 * Builds the device model of one transmitter type by registering named variables against device
 * addresses and attaching them to the shared vars table and per-channel tables inherited from
 * Transmitter. readConfiguration adds two extra pressure channels and the calibration
 * coefficients, and readSettings adds filter settings, twelve custom values, and gain and offset
 * for P1 and P2. generateHash depends on the coefficients from readConfiguration. Without them, or
 * on any other failure, it returns an empty string. After construction and after XML
 * deserialisation, the alternative channel names list is always left empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// Klasse für einen Leo5-Transmitter.
    /// </summary>
    public class TLeo5 : Transmitter
    {
        #region Konstruktoren

        /// <summary>
        /// Erzeugt einen LEO5-Transmitter mit vorgegebener Konfiguration.
        /// </summary>
        /// <param name="dYear">Baujahr</param>
        /// <param name="dWeek">Baukalenderwoche</param>
        /// <param name="dClass">Baureihe</param>
        /// <param name="dGroup">DKD-Gruppennummer</param>
        /// <param name="comConfig">Konfigurationsobjekt</param>
        public TLeo5(int dYear, int dWeek, int dClass, int dGroup,
                     Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "Leo 5";
            tempIntervalTic = 1;
            // The unit list starts empty instead of being left to the base class.
            startupUnits = new List<string>();
            // Runs after the base constructor, so it clears what the base set up.
            init();
        }

        /// <summary>
        /// Erzeugt einen LEO5-Transmitter mit der Standardkonfiguration.
        /// </summary>
        public TLeo5()
            : this(0, 0, 0, 0, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// Shared by the constructor and finishXmlDeserialisation so both paths end in the same
        /// state.
        /// </summary>
        private void init()
        {
            alternativeChannelNames.Clear();
        }

        #endregion

        #region Einstellungen und Konfiguration lesen

        /// <summary>
        /// Liest die Einstellungen des Transmitters.
        /// </summary>
        /// <param name="bus">Kommunikationsprotokoll-Objekt</param>
        public override void readSettings(GarvizaProtocoll bus)
        {
            // Only temp[1] and temp[2] are used below. The block therefore must hold at least
            // three bytes, or the indexing throws.
            byte[] temp = bus.F100(address, 3);

            // This entry and the next take the same byte temp[1] and differ only in the boolean
            // argument.
            vars.Add("tCompP1Channel", new F100Nibble(this, temp[1], 0x03, 1, false, SecurityLevel.Admin, SecurityLevel.Professional));
            vars.Add("tCompP2Channel", new F100Nibble(this, temp[1], 0x03, 1, true,  SecurityLevel.Admin, SecurityLevel.Professional));
            // These four entries share byte 2 of the block: two single bits (0 and 1) and two
            // masks (0x1C covers bits 2 to 4, 0x60 covers bits 5 and 6).
            vars.Add("adaptiveFilter", new F100Boolean(this, temp, 0x03, 2, 0, SecurityLevel.Admin, SecurityLevel.Professional));
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, temp, 0x03, 2, 1, SecurityLevel.Admin, SecurityLevel.Professional));
            vars.Add("overSamplingRatio", new F100MaskedByte(this, temp, 0x03, 2, 0x1C, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("samplePerAverage", new F100MaskedByte(this, temp, 0x03, 2, 0x60, SecurityLevel.Admin, SecurityLevel.Professional));
            // Twelve custom values sit at consecutive addresses 0x64 to 0x6F.
            vars.Add("customValue1", new F30Double(this, 0x64, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue2", new F30Double(this, 0x65, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue3", new F30Double(this, 0x66, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue4", new F30Double(this, 0x67, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue5", new F30Double(this, 0x68, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue6", new F30Double(this, 0x69, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue7", new F30Double(this, 0x6A, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue8", new F30Double(this, 0x6B, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue9", new F30Double(this, 0x6C, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue10", new F30Double(this, 0x6D, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue11", new F30Double(this, 0x6E, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("customValue12", new F30Double(this, 0x6F, SecurityLevel.Normal, SecurityLevel.Normal));

            // The channel indexer throws KeyNotFoundException when P1 was never registered. Gain
            // and offset are then skipped instead of aborting the read.
            try
            {
                // Because vars.Add is a Dictionary add, calling readSettings a second time on the
                // same object throws on the duplicate key.
                channels["P1"].Vars.Add("gain", new F30Double(this, 0x41, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P1"].Vars.Add("offset", new FZero(this, 0x41, 0x00, 0x01, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) // Messkanal fehlt
            {
            }

            // Handled like P1, so a missing P2 does not affect what was added for P1.
            try
            {
                channels["P2"].Vars.Add("gain", new F30Double(this, 0x43, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P2"].Vars.Add("offset", new FZero(this, 0x42, 0x02, 0x03, true, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) // Messkanal fehlt
            {
            }
        }

        /// <summary>
        /// Liest die Konfiguration des Transmitters.
        /// </summary>
        /// <param name="bus">Kommunikationsprotokoll-Objekt</param>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            // Each new channel's Number is set before its Name is used as the key, so the name
            // must already reflect the number when Add runs.
            PChannel channel = new PChannel(this);
            channel.Number = 8;
            channels.Add(channel.Name, channel);

            channel = new PChannel(this);
            channel.Number = 9;
            channels.Add(channel.Name, channel);

            // These lookups are not guarded, unlike those in readSettings. If the added channels
            // do not produce the keys P1Min and P1Max, the exception propagates.
            Channels["P1Min"].Vars.Add("minValue", new F30Double(this, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
            Channels["P1Min"].Vars.Add("maxValue", new F30Double(this, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));
            // P1Max uses the same addresses 0x50 and 0x51 as P1Min.
            Channels["P1Max"].Vars.Add("minValue", new F30Double(this, 0x50, SecurityLevel.Admin, SecurityLevel.Normal));
            Channels["P1Max"].Vars.Add("maxValue", new F30Double(this, 0x51, SecurityLevel.Admin, SecurityLevel.Normal));

            // These five entries are the inputs that generateHash reads by key.
            vars.Add("P1D_C", new F30Double(this, 0x15, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 0x19, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 0x1C, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 0x1D, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Normal));
        }

        /// <summary>
        /// Erzeugt einen Hashwert aus den Kalibrierkoeffizienten.
        /// </summary>
        /// <returns>Hashwert</returns>
        protected override string generateHash()
        {
            try
            {
                // The values are joined with no separator in a fixed order. Changing the order
                // changes the hash.
                string s = vars["P1D_C"].ToString() +
                           vars["P1C_C"].ToString() +
                           vars["P1B_D"].ToString() +
                           vars["P1B_C"].ToString() +
                           vars["abdt"].ToString();
                // MD5 yields 16 bytes, so the hex string is 32 characters once separators are
                // gone.
                byte[] temp = System.Security.Cryptography.MD5.Create().
                                  ComputeHash(Encoding.ASCII.GetBytes(s));
                // Removing the spaces leaves only the hex digits in the result.
                return KUtil.ArrayToString(temp).Replace(" ", "");
            }
            catch (Exception)
            {
            }

            // Reached when a key is missing, for example if readConfiguration has not run, or when
            // hashing fails.
            return "";
        }

        #endregion

        #region XML

        /// <summary>
        /// Wird nach der XML-Deserialisierung aufgerufen.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            // The base restore runs first, so the clear in init is not overwritten afterwards.
            base.finishXmlDeserialisation();
            init();
        }

        #endregion
    }
}
