/*
 * Models the HummingBird transmitter. readSettings and readConfiguration read raw values over the
 * bus and register typed variable objects in the shared vars collection. generateHash later joins
 * five of those configuration variables into an MD5 text, so readConfiguration must have run
 * first. The static helpers convert between raw index bytes and baud rate, OSR, SPA, SPS and
 * conversion-time values, and throw on indexes they do not know. isPUnit and setCalcChannelUnit
 * share one set of calculation codes, the ones that get the unit bar.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Garviza.Communication;
using Garviza.Util;
using System.Collections.Generic;

namespace Garviza.Device {
    public class THB : Transmitter {
        public THB(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig) {
            type = "HummingBird";

            // Starts with an empty calculation table; nothing in this class fills it.
            calculations = new Dictionary<int, string>();
            init();
        }

        /// <summary>
        /// Parameterless constructor that passes zeros and an empty communication configuration to
        /// the main constructor; finishXmlDeserialisation completes the setup afterwards.
        /// </summary>
        public THB()
            : this(0, 0, 0, 0, new Dictionary<string, object>()) {
        }

        /// <summary>
        /// Holds no setup for this device; it is called from the constructor and again after XML
        /// deserialisation.
        /// </summary>
        private void init() {
        }

        public override void readSettings(GarvizaProtocoll bus) {
            byte[] content;

            // Reads block 0 of the F100 area from this device's address; the baud-rate nibble is
            // taken from content[1], and the parity flags from bits 4 and 5 of byte 1.
            content = bus.F100(address, 0);
            // Baud-rate and parity variables exist only when softwareGreaterEqual(2, 40) holds;
            // otherwise these keys are absent, so code that reads them has to check for them
            // first.
            if (softwareGreaterEqual(2, 40)) {
                // The description text gives the same index encoding that indexToBaudrate and
                // baudrateToIndex convert: 0 means 9600 and 1 means 115200.
                vars.Add("baudrate", new F100Nibble(this, content[1], 0, 1, false, "0 = 9600 Baud; 1 = 115200 Baud",
                    SecurityLevel.Professional, SecurityLevel.Normal));

                vars.Add("parity", new F100Boolean(this, content, 0, 1, 4,
                    SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add("evenParity", new F100Boolean(this, content, 0, 1, 5,
                    SecurityLevel.Admin, SecurityLevel.Professional));
            }
            // Twelve user values at F30 addresses 100 to 111 are registered whatever the software,
            // each at Normal level for both access arguments.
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

        public override void readConfiguration(GarvizaProtocoll bus) {
            // These five keys are exactly the ones generateHash looks up, and it does so outside
            // its try block, so they must be registered before hashing.
            vars.Add("P1D_C", new F30Double(this, 21, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1C_C", new F30Double(this, 25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_D", new F30Double(this, 28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("P1B_C", new F30Double(this, 29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add("abdt", new F30Double(this, 99, SecurityLevel.Admin, SecurityLevel.Normal));

            // The analogue scaling and pressure range values are added only when
            // softwareGreaterEqual(17, 37) holds.
            if (softwareGreaterEqual(17, 37)) {
                Vars.Add("AnalogCustomerOffsetAbsolute", new F30Double(this, 132, SecurityLevel.Normal, SecurityLevel.Normal));
                Vars.Add("AnalogCustomerGain", new F30Double(this, 133, SecurityLevel.Normal, SecurityLevel.Normal));
                Vars.Add("pressure_range_minValue", new F30Double(this, 80, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("pressure_range_maxValue", new F30Double(this, 81, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("pressureMinSignal", new F30Double(this, 92, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("pressureMaxSignal", new F30Double(this, 93, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("analogueMinSignal", new F30Double(this, 94, SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("analogueMaxSignal", new F30Double(this, 95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
        }

        /// <summary>
        /// Joins the ToString forms of the five configuration variables in a fixed order, encodes
        /// the text as ASCII, hashes it with MD5 and returns KUtil's text of the digest with spaces
        /// removed; only the joining and hashing are guarded, and an exception there yields an
        /// empty string.
        /// </summary>
        protected override string generateHash() {
            string P1D_C = "";
            string P1C_C = "";
            string P1B_D = "";
            string P1B_C = "";
            string abdt = "";

            P1D_C = vars["P1D_C"].ToString();
            P1C_C = vars["P1C_C"].ToString();
            P1B_D = vars["P1B_D"].ToString();
            P1B_C = vars["P1B_C"].ToString();
            abdt = vars["abdt"].ToString();

            try {
                string all = P1D_C + P1C_C + P1B_D + P1B_C + abdt;

                return KUtil.ArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.ASCII.GetBytes(all))).Replace(" ", "");
            }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// Index 0 gives 9600 and 1 gives 115200; any other byte raises InvalidCastException with a
        /// translated message.
        /// </summary>
        public static int indexToBaudrate(byte index) {
            switch (index) {
                case 0:
                    return 9600;
                case 1:
                    return 115200;
                default:
                    throw new System.InvalidCastException("TS30_X2.indexToBaudrate -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + index);
            }
        }

        /// <summary>
        /// Reverse of indexToBaudrate, so baudrateToIndex(115200) returns 1; rates other than 9600
        /// and 115200 throw.
        /// </summary>
        public static byte baudrateToIndex(int baudrate) {
            switch (baudrate) {
                case 9600:
                    return 0;
                case 115200:
                    return (byte)1;
                default:
                    throw new System.InvalidCastException("TS30_X2.BaudrateToIndex -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + baudrate);
            }
        }

        /// <summary>
        /// Treats the index as a power of two: index 3 gives 2^3 = 8.
        /// </summary>
        public static int indexToSPA(byte b) {
            return (int)(System.Math.Pow(2, b));
        }

        /// <summary>
        /// Reverses indexToSPA by taking the base-2 logarithm of spa and casting it to byte.
        /// </summary>
        public static byte SPAToIndex(int spa) {
            return (byte)System.Math.Log(spa, 2);
        }

        /// <summary>
        /// Looks up the OSR value for indexes 0 to 7 and scales it by 0.7 at 115200 baud, so index
        /// 4 at 115200 gives 0.5 * 0.7 = 0.35; an unknown index leaves value at 0, and that 0
        /// triggers the exception.
        /// </summary>
        public static double indexToOSR(byte b, int baudrate) {
            double value = 0d;

            switch (b) {
                case 0:
                    value = 0.04;
                    break;
                case 1:
                    value = 0.07;
                    break;
                case 2:
                    value = 0.1;
                    break;
                case 3:
                    value = 0.2;
                    break;
                case 4:
                    value = 0.5;
                    break;
                case 5:
                    value = 1;
                    break;
                case 6:
                    value = 2;
                    break;
                case 7:
                    value = 4;
                    break;
            }

            if (baudrate == 115200) {
                value *= 0.7D;
            }


            if (value != 0) return value;
            else
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Reverses indexToOSR by testing osr for exact equality against each table value times the
        /// same baud factor, so a value from indexToOSR(4, 115200), passed back with 115200,
        /// returns 4.
        /// </summary>
        public static byte OSRToIndex(double osr, int baudrate) {
            double baudFaktor = 1;
            if (baudrate == 115200) {
                baudFaktor = 0.7;
            }

            if (osr == 0.04 * baudFaktor)
                return 0;
            if (osr == 0.07 * baudFaktor)
                return 1;
            if (osr == 0.1 * baudFaktor)
                return 2;
            if (osr == 0.2 * baudFaktor)
                return 3;
            if (osr == 0.5 * baudFaktor)
                return 4;
            if (osr == 1 * baudFaktor)
                return 5;
            if (osr == 2 * baudFaktor)
                return 6;
            if (osr == 4 * baudFaktor)
                return 7;

            // No table entry matched at the given baud rate.
            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Computes the convert time of OSR and SPA for a given Baudrate
        /// </summary>
        /// <param name="spaIndex">Index of SPA</param>
        /// <param name="osrIndex">Index of OSR</param>
        /// <param name="baudrate">Baudrate</param>
        /// <param name="trans">Transmitter</param>
        /// <returns>Time in ms</returns>
        public static double getConvertTime(int spaIndex, int osrIndex, int baudrate, Transmitter trans) {

            // Both indexes must lie in 0 to 3; any other pair returns 0 instead of throwing.
            if (spaIndex >= 0 && spaIndex < 4 && osrIndex >= 0 && osrIndex < 4) {
                // Each cell equals 0.5 * 2^(spa + osr) ms, so raising either index by one doubles
                // the time.
                double[,] valuesOSR = new double[,] {
                                                        {0.5, 1, 2, 4},
                                                        {1, 2, 4, 8},
                                                        {2, 4, 8, 16},
                                                        {4, 8, 16, 32}
                                                    };

                // The time doubles when the transmitter has both P1 and P2 channels; SPA index 2,
                // OSR index 3 at 115200 baud gives 16 * 0.7 * 2, about 22.4 ms.
                double measureCount = 1;

                if (trans.Channels.ContainsKey("P1") && trans.Channels.ContainsKey("P2"))
                    measureCount = 2;

                if (baudrate == 115200)
                    return valuesOSR[spaIndex, osrIndex] * 0.7D * measureCount;

                return valuesOSR[spaIndex, osrIndex] * measureCount;
            }

            return 0;
        }


        /// <summary>
        /// Only index bytes 5, 6 and 7 are known, giving 120, 240 and 480; int_indexToSPS_Byte
        /// produces these bytes from 0-based indexes.
        /// </summary>
        public static int indexToSPS(byte b) {
            int value_sps = -1;
            switch (b) {
                case 5:
                    value_sps = 120;
                    break;
                case 6:
                    value_sps = 240;
                    break;
                case 7:
                    value_sps = 480;
                    break;
                default:
                    value_sps = -1;
                    break;
            }
            if (value_sps != -1) return value_sps;
            else
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Uses the same byte encoding 5, 6 and 7 as indexToSPS and returns text, so byte 6 gives
        /// "4" where indexToSPS gives 240.
        /// </summary>
        public static string byte_indexToWandlungszeit(byte b) {
            string value_wandlungszeit = "";
            switch (b) {
                case 5:
                    value_wandlungszeit = "8";
                    break;
                case 6:
                    value_wandlungszeit = "4";
                    break;
                case 7:
                    value_wandlungszeit = "2";
                    break;
                default:
                    value_wandlungszeit = "";
                    break;
            }
            if (value_wandlungszeit != "") return value_wandlungszeit;
            else
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Same values keyed by a 0-based index: 0, 1 and 2 give "8", "4" and "2", matching bytes
        /// 5, 6 and 7 in byte_indexToWandlungszeit.
        /// </summary>
        public static string int_indexToWandlungszeit(int i) {
            string value_wandlungszeit = "";
            switch (i) {
                case 0:
                    value_wandlungszeit = "8";
                    break;
                case 1:
                    value_wandlungszeit = "4";
                    break;
                case 2:
                    value_wandlungszeit = "2";
                    break;
                default:
                    value_wandlungszeit = "";
                    break;
            }
            if (value_wandlungszeit != "") return value_wandlungszeit;
            else
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Moves a 0-based index onto the byte encoding by adding 5: index 1 becomes 6, which
        /// indexToSPS turns into 240; 0 serves as the not-found marker because no valid result is
        /// 0.
        /// </summary>
        public static byte int_indexToSPS_Byte(int i) {
            byte value_sps = 0;
            switch (i) {
                case 0:
                    value_sps = 5;
                    break;
                case 1:
                    value_sps = 6;
                    break;
                case 2:
                    value_sps = 7;
                    break;
                default:
                    value_sps = 0;
                    break;
            }
            if (value_sps != 0) return value_sps;
            else
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// The base class finishes restoring its state before init runs, the same order as in the
        /// constructor.
        /// </summary>
        public override void finishXmlDeserialisation() {
            base.finishXmlDeserialisation();
            init();
        }

        /// <summary>
        /// A PChannel always counts; a CChannel counts only when its calculation variable holds
        /// 0x01, 0x08 or 0x0A to 0x0D, the codes setCalcChannelUnit maps to bar, and any other
        /// channel yields false.
        /// </summary>
        public override bool isPUnit(Channel c) {
            if (c is PChannel) {
                return true;
            }
            if (c is CChannel && c.Vars.ContainsKey("calculation")) {
                byte calc = c.Vars["calculation"].ToByte();

                switch (calc) {
                    //Punits
                    case 0x01:
                    case 0x08:
                    case 0x0A:
                    case 0x0B:
                    case 0x0C:
                    case 0x0D:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the unit of channel CH0 from its calculation code: the bar codes get bar, 0x07 and
        /// 0x09 get kg/m^3, and every other code gets "-"; CH0 and its calculation variable are
        /// read by indexer without a check, so both must exist.
        /// </summary>
        public void setCalcChannelUnit() {
            switch (channels["CH0"].Vars["calculation"].ToByte()) {
                //Punits
                case 0x01:
                case 0x08:
                case 0x0A:
                case 0x0B:
                case 0x0C:
                case 0x0D:
                    channels["CH0"].Unit = "bar";
                    break;
                //Density
                case 0x07:
                case 0x09:
                    channels["CH0"].Unit = "kg/m^3";
                    break;
                default:
                    channels["CH0"].Unit = "-";
                    break;
            }
        }
    }
}
