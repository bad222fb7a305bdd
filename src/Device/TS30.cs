/*
 * Describes one transmitter model to the rest of the program. It builds a firmware-dependent table
 * of CH0 calculation modes. It registers channels and their variables from F100 blocks 3, 0 and 2,
 * plus F30 indices and F32 byte 9. It derives CH0's unit from the chosen calculation and
 * fingerprints five F30 values with MD5. Channel-specific variables are only attached to channels
 * that `readConfiguration` has already added, so it is meant to run before `readSettings`. Static
 * helpers convert between raw indices and baud rate, samples per average, OSR factor and convert
 * time.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Garviza.Communication;
using Garviza.Util;
using System.Text;

namespace Garviza.Device
{
    /// <summary>
    /// Transmitter model reporting type "S30X"; its `calculations` table and variable set both grow
    /// with the device's software version as checked by `softwareGreaterEqual`.
    /// </summary>
    public class TS30 : Transmitter
    {
        /// <summary>
        /// `calculations` must be assigned before `init()`, because `init` clears it and fills it.
        /// </summary>
        public TS30(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig) : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "S30X";
            calculations = new Dictionary<int, string>();
            // The version checks in `init` depend on whatever software version the base
            // constructor set up.
            init();
        }
        /// <summary>
        /// Parameterless constructor, as required by `XmlSerializer`; it delegates with zeros and
        /// an empty communication configuration.
        /// </summary>
        public TS30() : this(0, 0, 0, 0, new Dictionary<string, object>()) { }

        /// <summary>
        /// Rebuilds the map from calculation code to display label. Clearing first lets it be
        /// called again, for example after deserialisation, without duplicate-key exceptions from
        /// `Add`.
        /// </summary>
        private void init()
        {
            calculations.Clear();
            // Codes 0 to 6 exist on every software version; 2 and 6 share the same translated
            // label.
            calculations.Add(0, tr.translate("inactive", "inaktiv"));
            calculations.Add(1, "P1 – P2");
            calculations.Add(2, tr.translate("special", "Spezial"));
            calculations.Add(3, "Sqrt(P1)");
            calculations.Add(4, "Sqrt(P2)");
            calculations.Add(5, "Sqrt(P1 – P2)");
            calculations.Add(6, tr.translate("special", "Spezial"));
            // Each later block adds codes only from that software version on. Version 2.40, for
            // example, gets codes 0 to 12 but not 13 or 14.
            if (this.softwareGreaterEqual(2, 27))
            {
                calculations.Add(7, "SF6 " + tr.translate("densitiyCalculation", "Dichteberechnung") + " (Beattie Bridgeman)");
                calculations.Add(8, "SF6 " + tr.translate("pressureAt20degrees", "Druck bei 20°C") + " (Beattie Bridgeman)");
            }
            if (this.softwareGreaterEqual(2, 40))
            {
                calculations.Add(9, "SF6 " + tr.translate("densitiyCalculation", "Dichteberechnung") + " (Dr. Döring)");
                calculations.Add(10, "SF6 " + tr.translate("pressureAt20degrees", "Druck bei 20°C") + " (Dr. Döring)");
                calculations.Add(11, "|P1|");
                calculations.Add(12, "|P1 – P2|");
            }
            if (this.softwareGreaterEqual(3, 20))
            {
                calculations.Add(13, tr.translate("basisPressureCompensatedDeviationPressure", "Basisdruckkompensierter Differenzdruck DACS3: Internes Baro"));
            }
            if (this.softwareGreaterEqual(5, 51))
            {
                calculations.Add(14, tr.translate("curveFittingToPoints", "Kurvenanpassung mit Geraden"));
            }
        }

        /// <summary>
        /// Reads F100 blocks 0 and 2 and registers device and channel variables, plus F30
        /// thresholds, calibration and user values. Each channel lookup is wrapped so a channel
        /// missing from this configuration is skipped instead of aborting the read.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {
            byte[] result;
            // Block 0 backs the baud rate, parity and the factory filter and sampling settings.
            result = bus.F100(address, 0);
            if (this.softwareGreaterEqual(2, 40))
            {
                // The baud-rate nibble encodes 0 as 9600 and 1 as 115200, matching
                // `indexToBaudrate`.
                vars.Add("baudrate", new F100Nibble(this, result[1], 0, 1, false, "0 = 9600 Baud; 1 = 115200 Baud", SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add("parity", new F100Boolean(this, result, 0, 1, 4, SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add("evenParity", new F100Boolean(this, result, 0, 1, 5, SecurityLevel.Admin, SecurityLevel.Professional));
            }
            if (this.softwareGreaterEqual(2, 40))
            {
                vars.Add("adaptiveFilterFactory", new F100Boolean(this, result, 0, 2, 0, SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add("tempLowPasFilterEnabledFactory", new F100Boolean(this, result, 0, 2, 1, SecurityLevel.Admin, SecurityLevel.Professional));
                // Same byte and mask arguments as the user-level `overSamplingRatio` and
                // `samplePerAverage` in `readConfiguration`, but read from block 0 instead of
                // block 3.
                vars.Add("overSamplingRatioFactory", new F100MaskedByte(this, result, 0, 2, 28, "2^(8+overSamplingRatio)", SecurityLevel.Admin, SecurityLevel.Admin));
                vars.Add("samplePerAverageFactory", new F100MaskedByte(this, result, 0, 2, 96, "2^samplePerAverage", SecurityLevel.Admin, SecurityLevel.Professional));
            }

            // From here on `result` holds block 2, which backs CH0's calculation code and the
            // temperature settings.
            result = bus.F100(address, 2);

            try
            {
                if (this.softwareGreaterEqual(5, 24))
                {
                    // CH0's calculation code comes from byte 2 of block 2. It has to be registered
                    // before `setCalcChannelUnit`, which reads it.
                    channels["CH0"].Vars.Add("calculation", new FByte(this, result, 2, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                }
                else
                {
                    channels["CH0"].Vars.Add("calculation", new FByte(this, result, 2, 2, SecurityLevel.Professional, SecurityLevel.Normal));
                }
            }
            catch (KeyNotFoundException) { }
            // Runs outside any try block, so it needs a "CH0" channel carrying "calculation";
            // otherwise the `KeyNotFoundException` leaves this method.
            setCalcChannelUnit();
            Vars.Add("temperaturMeasureIntervall", new FByte(this, result, 2, 3, "in Sekunden", SecurityLevel.Professional, SecurityLevel.Normal));
            // `cnt_Tcomp` and `lowPasFilter` share byte 4 of block 2 and differ only in the
            // boolean nibble selector.
            Vars.Add("cnt_Tcomp", new F100Nibble(this, result[4], 2, 4, false, "Tcomp-Intervall = cnt_Tcomp*temperaturMeasureIntervall", SecurityLevel.Professional, SecurityLevel.Normal));
            vars.Add("lowPasFilter", new F100Nibble(this, result[4], 2, 4, true, "Pn+1 = ((2^lowPasFilter-1)*Pn-1+Pn)/(2^lowPasFilter)", SecurityLevel.Professional, SecurityLevel.Normal));
            try
            {
                // The switch thresholds come from F30 indices 72/73 for Switch 1 and 78/79 for
                // Switch 2. Switch 2 exists only from software 2.40 on, as created in
                // `readConfiguration`.
                channels["Switch 1"].Vars.Add("switchUpperThreshold", new F30Double(this, 72, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Switch 1"].Vars.Add("switchLowerThreshold", new F30Double(this, 73, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            if (this.softwareGreaterEqual(2, 40))
            {
                try
                {
                    channels["Switch 2"].Vars.Add("switchUpperThreshold", new F30Double(this, 78, SecurityLevel.Normal, SecurityLevel.Normal));
                    channels["Switch 2"].Vars.Add("switchLowerThreshold", new F30Double(this, 79, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException) { }
            }
            try
            {
                // CH0 threshold, offset, gain and value range come from F30 indices 53, 70, 71, 90
                // and 91.
                channels["CH0"].Vars.Add("threshold", new F30Double(this, 53, SecurityLevel.Professional, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("offset", new F30Double(this, 70, SecurityLevel.Admin, SecurityLevel.Admin));
                channels["CH0"].Vars.Add("gain", new F30Double(this, 71, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("minValue", new F30Double(this, 90, SecurityLevel.Professional, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("maxValue", new F30Double(this, 91, SecurityLevel.Professional, SecurityLevel.Normal));
                // Kalibrierung von Delta-P
                channels["CH0"].Vars.Add("cvx1", new F30Double(this, 36, SecurityLevel.Normal, SecurityLevel.Normal));
                // The calibration table pairs `cvxN` at F30 index 35+N with `cvyN` at index 43+N.
                // For example, `cvx1` is index 36 and `cvy1` is index 44.
                channels["CH0"].Vars.Add("cvx2", new F30Double(this, 37, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx3", new F30Double(this, 38, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx4", new F30Double(this, 39, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx5", new F30Double(this, 40, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx6", new F30Double(this, 41, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx7", new F30Double(this, 42, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx8", new F30Double(this, 43, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy1", new F30Double(this, 44, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy2", new F30Double(this, 45, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy3", new F30Double(this, 46, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy4", new F30Double(this, 47, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy5", new F30Double(this, 48, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy6", new F30Double(this, 49, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy7", new F30Double(this, 50, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy8", new F30Double(this, 51, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            try
            {
                // Each pressure channel's offset is an `FZero` built with its own F30 index and
                // two further numbers: 64 with 0,1 for P1, and 66 with 2,3 for P2.
                channels["P1"].Vars.Add("offset", new FZero(this, 64, 0, 1, true, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P1"].Vars.Add("gain", new F30Double(this, 65, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException) { }
            try
            {
                channels["P2"].Vars.Add("offset", new FZero(this, 66, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["P2"].Vars.Add("gain", new F30Double(this, 67, SecurityLevel.Professional, SecurityLevel.Professional));

            }
            catch (KeyNotFoundException) { }
            // Twelve user values map to F30 indices 100 to 111, in order.
            Vars.Add("userValue 1", new F30Double(this, 100, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 2", new F30Double(this, 101, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 3", new F30Double(this, 102, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 4", new F30Double(this, 103, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 5", new F30Double(this, 104, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 6", new F30Double(this, 105, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 7", new F30Double(this, 106, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 8", new F30Double(this, 107, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 9", new F30Double(this, 108, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 10", new F30Double(this, 109, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 11", new F30Double(this, 110, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 12", new F30Double(this, 111, SecurityLevel.Normal, SecurityLevel.Normal));
        }

        /// <summary>
        /// Creates the channels this model exposes and attaches their configuration variables. Most
        /// of them come from F100 block 3, with F30 and, on newer software, F32 variables. It must
        /// run before `readSettings` so that the channel lookups there succeed.
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            byte[] result;
            byte resultByte;
            Channel analogChannel = new AChannel(this);
            analogChannel.Number = Channel.ChannelNameToNr("Analog 1");
            // Channels are keyed by their `Name`. Later lookups use literal keys such as "Analog
            // 1" and "CH0", and a mismatch falls into the `KeyNotFoundException` handlers.
            Channels.Add(analogChannel.Name, analogChannel);
            Channel ch0Channel = new CChannel(this);
            ch0Channel.Number = Channel.ChannelNameToNr("Ch0");
            Channels.Add(ch0Channel.Name, ch0Channel);
            // Block 3 supplies the switch sources and enables, the filter and sampling bits, the
            // analog unit and, on older software, the analog source.
            result = bus.F100(address, 3);

            SChannel switch1Channel = null;
            SChannel switch2Channel = null;
            // From 2.40 on there are two switches sharing byte 0 of block 3, each with its own
            // mask for the source and its own bit for the output enable. Older software has one
            // switch, whose source is the whole byte.
            if (this.softwareGreaterEqual(2, 40))
            {
                switch1Channel = new SChannel(this);
                switch1Channel.Number = Channel.ChannelNameToNr("Switch 1");
                switch1Channel.Vars.Add("switchSourceChannel", new F100MaskedByte(this, result, 3, 0, 7, "0 = CH0; 1 = P1; 2 = P2", SecurityLevel.Admin, SecurityLevel.Normal));
                switch1Channel.Vars.Add("switchOutputEnabled", new F100Boolean(this, result, 3, 0, 3, SecurityLevel.Admin, SecurityLevel.Normal));
                channels.Add("Switch 1", switch1Channel);

                switch2Channel = new SChannel(this);
                switch2Channel.Number = Channel.ChannelNameToNr("Switch 2");
                switch2Channel.Vars.Add("switchSourceChannel", new F100MaskedByte(this, result, 3, 0, 112, "0 = CH0; 1 = P1; 2 = P2", SecurityLevel.Admin, SecurityLevel.Normal));
                switch2Channel.Vars.Add("switchOutputEnabled", new F100Boolean(this, result, 3, 0, 7, SecurityLevel.Admin, SecurityLevel.Normal));
                channels.Add("Switch 2", switch2Channel);
            }
            else
            {
                switch1Channel = new SChannel(this);
                switch1Channel.Number = Channel.ChannelNameToNr("Switch 1");
                switch1Channel.Vars.Add("switchSourceChannel", new FByte(this, result, 3, 0, "0 = CH0; 1 = P1; 2 = P2", SecurityLevel.Professional, SecurityLevel.Normal));
                channels.Add("Switch 1", switch1Channel);
            }
            // The user-adjustable filter and sampling settings in block 3 appear only from
            // software 4.0 on.
            if (this.softwareGreaterEqual(4, 0))
            {
                vars.Add("adaptiveFilter", new F100Boolean(this, result, 3, 2, 0, SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add("tempLowPasFilterEnabled", new F100Boolean(this, result, 3, 2, 1, SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add("overSamplingRatio", new F100MaskedByte(this, result, 3, 2, 28, "2^(8+overSamplingRatio)", SecurityLevel.Admin, SecurityLevel.Admin));
                vars.Add("samplePerAverage", new F100MaskedByte(this, result, 3, 2, 96, "2^samplePerAverage", SecurityLevel.Professional, SecurityLevel.Normal));
            }
            // Byte 4 of block 3 holds the analog unit and, before 10.40, the analog source bit.
            analogChannel.Vars.Add("unit", new F100MaskedByte(this, result, 3, 4, 3, "1 = mA; 2=V", SecurityLevel.Admin, SecurityLevel.Normal));
            // From 10.40 on the analog source moves to a separate F32 byte 9, read with one extra
            // bus call, still as bit 4.
            if (this.softwareGreaterEqual(10, 40))
            {
                resultByte = bus.F32(address, 9);
                analogChannel.Vars.Add("analogueSourceChannel", new F32Boolean(this, resultByte, 9, 4, "F32(9) 0 = CH0; 1 = P1", SecurityLevel.Admin, SecurityLevel.Normal));
            }
            else
            {
                analogChannel.Vars.Add("analogueSourceChannel", new F100Boolean(this, result, 3, 4, 4, "0 = CH0; 1 = P1", SecurityLevel.Admin, SecurityLevel.Normal));
                
            }
            try
            {
                // Analog output scaling uses F30 indices 68 and 69, and its pressure and signal
                // ranges use 92 to 95.
                channels["Analog 1"].Vars.Add("offset", new F30Double(this, 68, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("gain", new F30Double(this, 69, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("pressureMinSignal", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("pressureMaxSignal", new F30Double(this, 93, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("analogueMinSignal", new F30Double(this, 94, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add("analogueMaxSignal", new F30Double(this, 95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException) { }
            // These five coefficients are the inputs to `generateHash`, which looks them up by
            // these exact keys.
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));
        }

        /// <summary>
        /// Joins the string forms of the five coefficients in a fixed order, hashes the ASCII bytes
        /// with MD5 and returns them as text with spaces stripped. The lookups run before the try,
        /// so a missing key throws to the caller; only failures while hashing or formatting give
        /// "".
        /// </summary>
        protected override string generateHash()
        {
            string p1d_c = "";
            string p1c_c = "";
            string p1b_d = "";
            string p1b_c = "";
            string abdt = "";
            //F30 - lesen - 21 - Quarz D-Koeffizient - P1D_C
            p1d_c = vars["P1D_C"].ToString();
            //F30 - lesen - 25 - Quarz C-Koeffizient - P1C_C
            p1c_c = vars["P1C_C"].ToString();
            //F30 - lesen - 28 - P1 Brechung D-Koeffizient - P1B_D
            p1b_d = vars["P1B_D"].ToString();
            //F30 - lesen - 29 - P1 Brechung C-Koeffizient - P1B_C
            p1b_c = vars["P1B_C"].ToString();
            //F30 - lesen - 99 - Analog Band Delta T - abdt
            abdt = vars["abdt"].ToString();
            try
            {
                // Changing the order of the concatenation changes the hash for the same
                // coefficients.
                String joined = p1d_c + p1c_c + p1b_d + p1b_c + abdt;
                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(joined))).Replace(" ", "");
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Maps the stored baud-rate index to bits per second. Only 0 and 1 are valid; any other
        /// index throws `InvalidCastException`.
        /// </summary>
        public static int indexToBaudrate(byte index)
        {
            switch (index)
            {
                case 0:
                    return 9600;
                case 1:
                    return 115200;
                default:
                    throw new InvalidCastException("TS30.indexToBaudrate -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + index);
            }
        }
        /// <summary>
        /// Inverse of `indexToBaudrate`. Any rate other than 9600 or 115200 throws.
        /// </summary>
        public static byte baudrateToIndex(int baudrate)
        {
            switch (baudrate)
            {
                case 9600:
                    return 0;
                case 115200:
                    return 1;
                default:
                    throw new InvalidCastException("TS30.BaudrateToIndex -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + baudrate);
            }
        }
        /// <summary>
        /// Samples per average is 2 to the power of the index; index 3 gives 8.
        /// </summary>
        public static int indexToSPA(byte b)
        {
            return (int)Math.Pow(2, b);
        }
        /// <summary>
        /// Truncating base-2 logarithm, so 8 gives 3, and a non-power such as 12 (log about 3.58)
        /// also gives 3.
        /// </summary>
        public static byte SPAToIndex(int spa)
        {
            return (byte)Math.Log(spa, 2);
        }
        /// <summary>
        /// converts the OSR index into the float value which is required for the calculation of the converttime
        /// </summary>
        /// <param name="b">index</param>
        /// <returns>a float value which is used as a factor to calculate the converttime</returns>
        public static double indexToOSR(byte b, int baudrate)
        {
            // Stays 0 for any index outside 0 to 7; that zero is what triggers the exception
            // below.
            double d = 0;
            switch (b)
            {
                case 0:
                    d = 0.04;
                    break;
                case 1:
                    d = 0.07;
                    break;
                case 2:
                    d = 0.1;
                    break;
                case 3:
                    d = 0.2;
                    break;
                case 4:
                    d = 0.5;
                    break;
                case 5:
                    d = 1;
                    break;
                case 6:
                    d = 2;
                    break;
                case 7:
                    d = 4;
                    break;
            }
            // At 115200 baud every factor is scaled by 0.7. Index 5, for example, yields 0.7
            // instead of 1.
            if (baudrate == 115200)
            {
                d *= 0.7;
            }
            if (d != 0)
            {
                return d;
            }
            throw new Communication.InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }
        /// <summary>
        /// converts the converttime factor in the corresponding state order of "convert time in ms" dropdown
        /// </summary>
        /// <param name="osr">converttime as float</param>
        /// <returns>the corresponding a index</returns>
        public static byte OSRToIndex(double osr, int baudrate)
        {
            // The scaling factor must match `indexToOSR`'s 115200 rule, or no entry will compare
            // equal.
            double d = 1;
            if (baudrate == 115200)
            {
                d = 0.7;
            }
            if (osr == 0.04 * d)
            {
                return 0;
            }
            if (osr == 0.07 * d)
            {
                return 1;
            }
            if (osr == 0.1 * d)
            {
                return 2;
            }
            if (osr == 0.2 * d)
            {
                return 3;
            }
            if (osr == 0.5 * d)
            {
                return 4;
            }
            if (osr == 1 * d)
            {
                return 5;
            }
            if (osr == 2 * d)
            {
                return 6;
            }
            if (osr == 4 * d)
            {
                return 7;
            }
            throw new Communication.InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Calculates the convert time
        /// </summary>
        /// <param name="spaIndex">SPA A table index: 0 = 2^1, 1=2^2, 2=2^3, 3=2^4</param>
        /// <param name="osrIndex">OSRA table index: 0=2^9, 1=2^10, 2=2^12, 3=2^13</param>
        /// <param name="baudrate">baudrate</param>
        /// <param name="trans">transmitter used to determine if there are one or two active internal sensors</param>
        /// <returns>converttime in ms</returns>
        public static double getConvertTime(int spaIndex, int osrIndex, int baudrate, Transmitter trans)
        {

            // Out-of-range indices skip the table and return 0, and `trans` is not touched in that
            // case.
            if (spaIndex >= 0 && spaIndex < 4 && osrIndex >= 0 && osrIndex < 4)
            {
                // Each entry doubles per step of either index. For example, `spaIndex` 2 with
                // `osrIndex` 1 gives 4 ms.
                double[,] d = { { 0.5, 1, 2, 4 }, { 1, 2, 4, 8 }, { 2, 4, 8, 16 }, { 4, 8, 16, 32 } };
                double factor = 1;
                // Having both P1 and P2 channels doubles the time, so the example becomes 8 ms; at
                // 115200 baud it is then 5.6 ms.
                if (trans.Channels.ContainsKey("P1") && trans.Channels.ContainsKey("P2"))
                {
                    factor = 2;
                }
                if (baudrate == 115200)
                {
                    return d[spaIndex, osrIndex] * 0.7 * factor;
                }
                else
                {
                    return d[spaIndex, osrIndex] * factor;
                }
            }
            return 0;
        }

        /// <summary>
        /// After XML deserialisation the base class restores its state first. Rebuilding
        /// `calculations` afterwards makes the labels follow the restored software version and the
        /// current translations.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            init();
        }

        /// <summary>
        /// Treats every pressure channel as pressure-valued. A calculated channel counts as
        /// pressure-valued only when its calculation code is 1, 8, 10, 11, 12 or 13. This is the
        /// same set that `setCalcChannelUnit` labels "bar", so the two lists must change together.
        /// </summary>
        public override bool isPUnit(Channel c)
        {
            if (c is PChannel)
            {
                return true;
            }
            if (c is CChannel)
            {
                // A calculated channel without a "calculation" variable, for example before
                // `readSettings` ran, counts as non-pressure.
                if (c.Vars.ContainsKey("calculation"))
                {
                    byte calc = c.Vars["calculation"].ToByte();
                    switch (calc)
                    {
                        case 1:
                        case 8:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// sets the CH0 unit and automaticaly updates the gui with the new unit if a connect/config event occours.
        /// </summary>
        public void setCalcChannelUnit()
        {
            // Maps the CH0 calculation code to a unit string. Pressure codes get "bar", the
            // density codes 7 and 9 get "kg/m^3", and every other code gets "-". Code 0, for
            // example, shows "-".
            switch (channels["CH0"].Vars["calculation"].ToByte())
            {
                case 1:
                case 8:
                case 10:
                case 11:
                case 12:
                case 13:
                    channels["CH0"].Unit = "bar";
                    break;
                case 7:
                case 9:
                    channels["CH0"].Unit = "kg/m^3";
                    break;
                default:
                    channels["CH0"].Unit = "-";
                    break;
            }
        }
    }
}
