/*
 * Models one transmitter type. The constructors set its type label and tick interval and register
 * a translated Volume name. readConfiguration adds its switch and analog channels and five
 * F30Double vars, and generateHash turns those five into one fingerprint string. readSettings
 * reads parameter blocks over the bus into vars on the device and on named channels, skipping any
 * channel that is not present. Channels it should extend must therefore exist before it runs. init
 * runs again after XML loading so the name entry is there in both cases.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Communication;
using Garviza.Util;

namespace Garviza.Device
{
    public class TCastello: Transmitter
    {
        Translator my_tr;

        /// <summary>
        /// All five arguments go to the Transmitter constructor. The Translator singleton is
        /// fetched before init because init uses it.
        /// </summary>
        public TCastello(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "Castello";
            tempIntervalTic = 0.5;
            my_tr = Translator.Instance;
            init();
        }

        /// <summary>
        /// Passes zeros and an empty configuration, and still runs init through the chained
        /// constructor. An instance created this way therefore already has the Volume entry when
        /// finishXmlDeserialisation calls init again.
        /// </summary>
        public TCastello() : this(0, 0, 0, 0, new Dictionary<string, object>()) { }

        /// <summary>
        /// Stores the translated Volume text under key 0 of alternativeChannelNames. The
        /// ContainsValue check makes any later call, such as the one from finishXmlDeserialisation,
        /// leave the map unchanged.
        /// </summary>
        private void init()
        {
            if (!alternativeChannelNames.ContainsValue(my_tr.translate("Volume", "Volume")))
            {
                alternativeChannelNames.Add(0, my_tr.translate("Volume", "Volume"));
            }
        }

        /// <summary>
        /// Each bus.F100 call reads one block from this device's address. The byte-based vars are
        /// built from that block with its block number and a byte index, plus a bit number or mask
        /// where only part of a byte is used.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] tmp;
            String unitText;
            String chName = my_tr.translate("Volume", "Volume");

            // Block 2 contributes one whole-byte var, taken from byte index 4.
            tmp = bus.F100(address, 2);
            vars.Add("temperaturMeasureIntervall", new FByte(this, tmp, 2, 4, SecurityLevel.Admin, SecurityLevel.Normal));

            tmp = bus.F100(address, 3);
            // The nibble var is built from byte 1 alone. The four vars after it share byte 2 on
            // disjoint bits: bit 0, bit 1, mask 0b00011100 (bits 2 to 4) and mask 0b01100000 (bits
            // 5 and 6).
            vars.Add("tCompP1Channel", new F100Nibble(this, tmp[1], 3, 1, false, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("adaptiveFilter", new F100Boolean(this, tmp, 3, 2, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, tmp, 3, 2, 1, SecurityLevel.Admin, SecurityLevel.Normal));
            // For example, with byte 2 equal to 0b00101101, this mask keeps 0b00001100 and the
            // next one keeps 0b00100000.
            vars.Add("overSamplingRatio", new F100MaskedByte(this, tmp, 3, 2, 0b00011100, SecurityLevel.Admin, SecurityLevel.Admin));
            vars.Add("samplePerAverage", new F100MaskedByte(this, tmp, 3, 2, 0b01100000, SecurityLevel.Professional, SecurityLevel.Normal));

            varGroups.Add("lock");
            // The lock flags are block 15, byte 0, bits 0 and 2-7.
            tmp = bus.F100(address, 15);
            vars.Add("lockFunctionMin", new F100Boolean(this, tmp, 15, 0, 0, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionReset", new F100Boolean(this, tmp, 15, 0, 2, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionOff", new F100Boolean(this, tmp, 15, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionMano", new F100Boolean(this, tmp, 15, 0, 4, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroSet", new F100Boolean(this, tmp, 15, 0, 5, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionZeroRes", new F100Boolean(this, tmp, 15, 0, 6, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("lockFunctionCont", new F100Boolean(this, tmp, 15, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));

            // Blocks 10 to 13 are each read once and split into whole-byte vars by byte index from
            // 0. Block 11 gives displayUnit, which the unit step at the end of this method reads
            // back.
            tmp = bus.F100(address, 10);
            vars.Add("tankType", new FByte(this, tmp, 10, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankEnding", new FByte(this, tmp, 10, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            tmp = bus.F100(address, 11);
            vars.Add("displayUnit", new FByte(this, tmp, 11, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("positionDecimalpoint", new FByte(this, tmp, 11, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("displayTime", new FByte(this, tmp, 11, 2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("displayChannel", new FByte(this, tmp, 11, 3, SecurityLevel.Normal, SecurityLevel.Normal));
            tmp = bus.F100(address, 12);
            vars.Add("p1Type", new FByte(this, tmp, 12, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("p2Type", new FByte(this, tmp, 12, 1, SecurityLevel.Normal, SecurityLevel.Normal));
            tmp = bus.F100(address, 13);
            vars.Add("buttonMode", new FByte(this, tmp, 13, 0, SecurityLevel.Normal, SecurityLevel.Normal));

            // F30Double vars take only a hex address here and no data from a read block.
            vars.Add("tankHeight", new F30Double(this, 0x78, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankWidth", new F30Double(this, 0x79, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankLength", new F30Double(this, 0x7A, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("sensorDepth", new F30Double(this, 0x7B, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("liquidDensity", new F30Double(this, 0x7C, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("flashingLow", new F30Double(this, 0x7D, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("flashingHigh", new F30Double(this, 0x7E, SecurityLevel.Normal, SecurityLevel.Normal));
            // The pressure entries sit on consecutive addresses, tankPressureN at 0x8C + N, so
            // tankPressure1 is 0x8D and tankPressure15 is 0x9B. The display entries follow at
            // tankDisplayN = 0x9B + N, from 0x9C to 0xAA.
            vars.Add("tankPressure1", new F30Double(this, 0x8D, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure2", new F30Double(this, 0x8E, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure3", new F30Double(this, 0x8F, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure4", new F30Double(this, 0x90, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure5", new F30Double(this, 0x91, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure6", new F30Double(this, 0x92, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure7", new F30Double(this, 0x93, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure8", new F30Double(this, 0x94, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure9", new F30Double(this, 0x95, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure10", new F30Double(this, 0x96, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure11", new F30Double(this, 0x97, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure12", new F30Double(this, 0x98, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure13", new F30Double(this, 0x99, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure14", new F30Double(this, 0x9A, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankPressure15", new F30Double(this, 0x9B, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay1", new F30Double(this, 0x9C, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay2", new F30Double(this, 0x9D, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay3", new F30Double(this, 0x9E, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay4", new F30Double(this, 0x9F, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay5", new F30Double(this, 0xA0, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay6", new F30Double(this, 0xA1, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay7", new F30Double(this, 0xA2, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay8", new F30Double(this, 0xA3, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay9", new F30Double(this, 0xA4, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay10", new F30Double(this, 0xA5, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay11", new F30Double(this, 0xA6, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay12", new F30Double(this, 0xA7, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay13", new F30Double(this, 0xA8, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay14", new F30Double(this, 0xA9, SecurityLevel.Normal, SecurityLevel.Normal));
            vars.Add("tankDisplay15", new F30Double(this, 0xAA, SecurityLevel.Normal, SecurityLevel.Normal));

            vars.Add("resolution", new F30Double(this, 0x5C, SecurityLevel.Admin, SecurityLevel.Normal));
            

            //Offset
            try
            {
                // Looking up a channel key that this device lacks throws KeyNotFoundException. The
                // empty catch lets that channel go without an offset while the method continues.
                // Each channel has its own try, so one missing key does not skip the others.
                this.channels["P1"].Vars.Add("offset", new F30Double(this, 0x40, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException ex) { }
            try
            {
                this.channels["P2"].Vars.Add("offset", new F30Double(this, 0x42, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException ex) { }
            try
            {
                this.channels["CH6"].Vars.Add("offset", new F30Double(this, 0x46, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException ex) { }

            try
            {
                // Each analog channel gets four vars on four consecutive addresses: 0x5C to 0x5F
                // here and 0x60 to 0x63 for Analog 2. The first lookup already throws when the
                // channel is absent, so then none of the four is added.
                this.channels["Analog 1"].Vars.Add("pressureMinSignal", new F30Double(this, 0x5C, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 1"].Vars.Add("pressureMaxSignal", new F30Double(this, 0x5D, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 1"].Vars.Add("analogueMinSignal", new F30Double(this, 0x5E, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 1"].Vars.Add("analogueMaxSignal", new F30Double(this, 0x5F, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException ex) { }
            try
            {
                this.channels["Analog 2"].Vars.Add("pressureMinSignal", new F30Double(this, 0x60, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 2"].Vars.Add("pressureMaxSignal", new F30Double(this, 0x61, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 2"].Vars.Add("analogueMinSignal", new F30Double(this, 0x62, SecurityLevel.Admin, SecurityLevel.Normal));
                this.channels["Analog 2"].Vars.Add("analogueMaxSignal", new F30Double(this, 0x63, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException ex) { }

            //Grenzen und Polarität
            try
            {
                // The thresholds sit on adjacent addresses, 0x48/0x49 for Switch 1 and 0x4E/0x4F
                // for Switch 2. The F106 read comes after the first lookup, so a missing channel
                // skips that bus read as well. Switch 1 uses block 9 and Switch 2 uses block 10,
                // each at byte 0.
                this.channels["Switch 1"].Vars.Add("switchLowerThreshold", new F30Double(this, 0x48, SecurityLevel.Normal, SecurityLevel.Normal));
                this.channels["Switch 1"].Vars.Add("switchUpperThreshold", new F30Double(this, 0x49, SecurityLevel.Normal, SecurityLevel.Normal));
                tmp = bus.F106(address, 9);
                this.channels["Switch 1"].Vars.Add("openCloseConfig", new FByte(0x6A, this, tmp, 9, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException ex) { }

            try
            {
                this.channels["Switch 2"].Vars.Add("switchLowerThreshold", new F30Double(this, 0x4E, SecurityLevel.Normal, SecurityLevel.Normal));
                this.channels["Switch 2"].Vars.Add("switchUpperThreshold", new F30Double(this, 0x4F, SecurityLevel.Normal, SecurityLevel.Normal));
                tmp = bus.F106(address, 10);
                this.channels["Switch 2"].Vars.Add("openCloseConfig", new FByte(0x6A, this, tmp, 10, 0, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException ex) { }


            //Einheit
            try
            {
                // Turns the displayUnit byte into the unit text of the channel stored under the
                // same translated Volume name init uses. A value of 2 gives "US Gallon" and any
                // value above 3 gives "n.def.". Nothing is set when no channel has that name.
                UInt32 displayUnit = this.Vars["displayUnit"].ToByte();
                switch (displayUnit)
                {
                    case 0:
                        unitText = "Liter";
                        break;
                    case 1:
                        unitText = "Hectoliter";
                        break;
                    case 2:
                        unitText = "US Gallon";
                        break;
                    case 3:
                        unitText = "%";
                        break;
                    default:
                        unitText = "n.def.";
                        break;
                }
                if (channels.ContainsKey(chName)) channels[chName].Unit = unitText;
            }
            catch (KeyNotFoundException kfe)
            {
            }
        }

        /// <summary>
        /// Adds two switch channels and two analog channels, each numbered by ChannelNameToNr from
        /// its name. The analog ones are stored under their Name property rather than a literal
        /// key. It then registers the five vars that generateHash combines.
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            Channels.Add("Switch 1", new SChannel(this) { Number = Channel.ChannelNameToNr("Switch 1") });
            Channels.Add("Switch 2", new SChannel(this) { Number = Channel.ChannelNameToNr("Switch 2") });



            AChannel a = new AChannel(this);
            a.Number = Channel.ChannelNameToNr("Analog 1");
            Channels.Add(a.Name, a);

            a = new AChannel(this);
            a.Number = Channel.ChannelNameToNr("Analog 2");
            Channels.Add(a.Name, a);

            vars.Add("P1D_C", new F30Double(this, 0x15, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 0x19, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 0x1C, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 0x1D, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));

            vars.Add("abdt", new F30Double(this, 0x63, Util.SecurityLevel.Admin, Util.SecurityLevel.Normal));

        }

        protected override string generateHash()
        {

            try
            {
                // Joins the text forms of the five vars in a fixed order, so changing that order
                // or any of those texts changes the result. A missing key or any other failure is
                // caught and leads to the empty string returned at the end.
                String calcString = vars["P1D_C"].ToString() + vars["P1C_C"].ToString() + vars["P1B_D"].ToString() + vars["P1B_C"].ToString() + vars["abdt"].ToString();

                // The MD5 digest of the ASCII bytes is turned into text by KUtil.ArrayToString,
                // and every space is removed, leaving one unbroken string.
                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(calcString))).Replace(" ", "");
            }
            catch (Exception ex)
            {
            }
            return "";
        }


        /// <summary>
        /// The base class finishes first, then init makes sure the Volume name entry exists.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            init();
        }

    }
}
