/*
 * Models one transmitter type on top of the Transmitter base class. The constructor sets the type
 * tag to "S30X2" and empties the calculations map. readSettings and readConfiguration query the
 * device through the protocol bus object and register typed value wrappers in the device-level
 * vars/Vars collections and in the Vars of individual channels. Which wrappers get registered
 * depends on software-version checks, on which channels exist and on flags read along the way.
 * generateHash depends on five keys that readConfiguration registers. The static helpers convert
 * device index bytes to and from baud rates, SPA, OSR, sample rates, conversion times and display
 * labels, and throw on unknown input; isPUnit and setCalcChannelUnit classify calculation channels
 * by their "calculation" code.
 */
using System;
using Garviza.Communication;
using Garviza.Util;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Garviza.Device {
    public class TS30_X2 : Transmitter  {
        /// <summary>
        /// Set only in readConfiguration, from the string that bus.F30_LFSensVers returns. That
        /// happens only when a "ConTc" channel exists and LF_ON reads true; otherwise it stays
        /// null, and LF_Sensor_Version returns null.
        /// </summary>
        private string LF_sensor_ver;
        /// <summary>
        /// Creates a new TS30_X2
        /// </summary>
        public TS30_X2(  
                       int dYear  
                     , int dWeek  
                     , int dClass  
                     , int dGroup  
                     , Dictionary<string, object> comConfig  
               ) : base(dYear,  
                        dWeek,  
                        dClass,  
                        dGroup,  
                        comConfig
        ) {
            // The type tag and the empty calculations map are set after the base constructor has
            // run, so they replace whatever the base left in these fields.
            type = "S30X2";
            calculations = new  Dictionary<int, string>() { };
            // init has an empty body. finishXmlDeserialisation also calls it, so objects built by
            // the constructor and objects rebuilt from XML run the same initialisation step.
            this.init();
        }

        /// <summary>
        /// Creates a new TS30_X2
        /// </summary>
        public TS30_X2(): this( 0,  
                                0,  
                                0,  
                                0,  
                                new Dictionary<string, object>()
                           )
        {
        }

        /// <summary>
        /// Initialisiert die Datenstruktur
        /// </summary>
        private void init() {
        }
        /// <summary>
        /// Reads values from the device
        /// </summary>
        /// <param name="bus">A GarvizaProtocol instance</param>
        public override void readSettings(GarvizaProtocoll bus) {
            // Filled block by block through bus.F100. The number passed to F100 is repeated as the
            // first numeric argument of every F100 wrapper built from that block: block 0 pairs
            // with 0, and block 2 pairs with 2.
            byte[] arr=null;

            // Block 0 supplies byte 1 for the communication settings and byte 2 for the factory
            // filter flags.
            arr = (bus.F100(this.address, 0));

            // On software below (2, 40) the baudrate, parity and evenParity keys are not added at
            // all, so code that reads them must allow for their absence.
            if (this.softwareGreaterEqual(2, 40) ) {
                // The nibble comes from arr[1], and the arguments 0 and 1 give the block and byte
                // it came from. The description maps 0 and 1 to the same two rates that
                // indexToBaudrate and baudrateToIndex convert.
                vars.Add("baudrate", new F100Nibble(this,
                                                    arr[1],
                                                    0,
                                                    1,
                                                    false,
                                                    "0 = 9600 Baud; 1 = 115200 Baud",
                                                    SecurityLevel.Professional,
                                                    SecurityLevel.Normal
                                                    ));
                // Bit 4 of byte 1 in block 0. evenParity, added next, is bit 5 of the same byte.
                // Both wrappers receive the whole array rather than a single byte.
                vars.Add("parity", new F100Boolean(this,
                                                   arr,
                                                   0,
                                                   1,
                                                   4,
                                                   SecurityLevel.Admin,
                                                   SecurityLevel.Professional
                                                   ));

                // Shares the byte with parity and reads the neighbouring bit, 5 instead of 4.
                // Parity and evenParity are kept as separate keys.
                vars.Add("evenParity", new F100Boolean(this,
                                                   arr,
                                                   0,
                                                   1,
                                                   5,
                                                   SecurityLevel.Admin,
                                                   SecurityLevel.Professional
                                                   ));
            }

            // The same version condition as the previous block, kept separate for the filter
            // flags. readConfiguration registers non-"Factory" counterparts at the same byte 2 and
            // bits 0 and 1, but from block 3 and under the version check (13, 10).
            if (this.softwareGreaterEqual(2, 40) ) {
                // Bit 0 of byte 2 in block 0.
                vars.Add("adaptiveFilterFactory", new F100Boolean(this,
                                                   arr,
                                                   0,
                                                   2,
                                                   0,
                                                   SecurityLevel.Admin,
                                                   SecurityLevel.Professional
                                                   ));

                // Bit 1 of byte 2 in block 0, next to adaptiveFilterFactory.
                vars.Add("tempLowPasFilterEnabledFactory", new F100Boolean(this,
                                                   arr,
                                                   0,
                                                   2,
                                                   1,
                                                   SecurityLevel.Admin,
                                                   SecurityLevel.Professional
                                                   ));
            }

            // Reassigning the local only changes what arr points to. The wrappers built above keep
            // the block-0 array they were given.
            arr = (bus.F100(this.address, 2));

            // Byte 4 of block 2, with the flag true where baudrate passed false. By the formula in
            // its description, a value of 3 gives Pn+1 = (7*Pn-1 + Pn)/8, and a value of 0 gives
            // (0 + Pn)/1 = Pn, which means no smoothing.
            vars.Add("lowPasFilter", new F100Nibble(this,
                                                arr[4],
                                                2,
                                                4,
                                                true,
                                                "Pn+1 = ((2^lowPasFilter-1)*Pn-1+Pn)/(2^lowPasFilter)",
                                                SecurityLevel.Professional,
                                                SecurityLevel.Normal
                                                ));

            // When there is no "P1" channel, the indexer throws before anything is added and the
            // empty handler swallows it. The device then simply has no P1 offset or gain, and the
            // rest of readSettings still runs.
            try {
                // In every channel's offset FZero in this file, the third argument equals the
                // register minus 64 and the fourth is one more. For example, 76 gives 12 and 13.
                // The matching gain register is the offset register plus one.
                this.channels["P1"].Vars.Add("offset", new FZero(this,
                                                                 64,
                                                                 0,
                                                                 1,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                // Gain of P1 at decimal 65, directly after the offset at 64. Both SecurityLevel
                // arguments are Professional, where the offset uses Normal for both.
                this.channels["P1"].Vars.Add("gain", new F30Double(this,
                                                                 65,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
            } catch (KeyNotFoundException) {

            }

            // Twelve user values at the consecutive hexadecimal registers 0x64 to 0x6F, which is
            // decimal 100 to 111. These are not the P1 registers above, which are decimal 64 and
            // 65. They are added with no version check and with Normal for both levels.
            Vars.Add("userValue 1", new F30Double(this, 0x64, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 2", new F30Double(this, 0x65, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 3", new F30Double(this, 0x66, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 4", new F30Double(this, 0x67, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 5", new F30Double(this, 0x68, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 6", new F30Double(this, 0x69, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 7", new F30Double(this, 0x6A, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 8", new F30Double(this, 0x6B, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 9", new F30Double(this, 0x6C, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 10", new F30Double(this, 0x6D, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 11", new F30Double(this, 0x6E, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 12", new F30Double(this, 0x6F, SecurityLevel.Normal, SecurityLevel.Normal));
        }

        /// <summary>
        /// Reads settings from the device
        /// </summary>
        /// <param name="bus">A GarvizaProtocol instance</param>
        public override void readConfiguration(GarvizaProtocoll bus) {
            // The same block-by-block pattern as readSettings, using blocks 3 and 5.
            byte[] arr=null;

            // Block 3 is requested unconditionally, even though it is read only inside the version
            // check that follows.
            arr = (bus.F100(this.address, 3));
            // On software below (13, 10) neither adaptiveFilter nor tempLowPasFilterEnabled
            // exists; the Factory variants depend on the separate (2, 40) check in readSettings.
            if (this.softwareGreaterEqual(13, 10) ) {
                // Bit 0 of byte 2 in block 3. It mirrors adaptiveFilterFactory from block 0, with
                // lower SecurityLevel arguments.
                vars.Add("adaptiveFilter", new F100Boolean(this,
                                                   arr,
                                                   3,
                                                   2,
                                                   0,
                                                   SecurityLevel.Professional,
                                                   SecurityLevel.Normal
                                                   ));

                // Bit 1 of byte 2 in block 3, next to adaptiveFilter.
                vars.Add("tempLowPasFilterEnabled", new F100Boolean(this,
                                                   arr,
                                                   3,
                                                   2,
                                                   1,
                                                   SecurityLevel.Professional,
                                                   SecurityLevel.Normal
                                                   ));
            }

            // Block 5 is requested inside the check, so older software never receives that
            // request.
            if (this.softwareGreaterEqual(13, 10) ) { 
                arr = (bus.F100(this.address, 5));
                // One whole byte, index 4 of block 5, passed as an FByte rather than as a nibble
                // or bit.
                vars.Add("ConversionSpeedADC", new FByte(this,
                                                        arr,
                                                        5,
                                                        4,
                                                        SecurityLevel.Professional,
                                                        SecurityLevel.Normal
                                                        ));
            }

            // These five values at 0x15, 0x19, 0x1C, 0x1D and 0x63 are added on every software
            // version. generateHash looks up exactly these keys, so it needs readConfiguration to
            // have run on the same instance.
            vars.Add("P1D_C", new F30Double(this,
                                             0x15, SecurityLevel.Admin, SecurityLevel.Normal
                                            ));
            vars.Add("P1C_C", new F30Double(this,
                                             0x19, SecurityLevel.Admin, SecurityLevel.Normal
                                            ));
            vars.Add("P1B_D", new F30Double(this,
                                             0x1C, SecurityLevel.Admin, SecurityLevel.Normal
                                            ));
            vars.Add("P1B_C", new F30Double(this,
                                             0x1D, SecurityLevel.Admin, SecurityLevel.Normal
                                            ));
            vars.Add("abdt", new F30Double(this,
                                             0x63, SecurityLevel.Admin, SecurityLevel.Normal
                                            ));
            // The presence of a "ConTc" channel selects the branch. Both branches register offset
            // and gain for P2, T and TOB2; only the else branch registers TOB1.
            if (Channels.ContainsKey("ConTc")){
                byte ByteTemp;

                // F32 register 1 is read once and used by two wrappers that look at the same bit
                // 7. They differ only in their key and in the first SecurityLevel argument.
                ByteTemp = bus.F32(this.address, 1);     
                Vars.Add("Conductivity Sensor", new F32Boolean(this, ByteTemp, 1, 7, "F32(1)", SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add("LF_Available", new F32Boolean(this, ByteTemp, 1, 7, "F32(1)", SecurityLevel.Professional, SecurityLevel.Normal));
           
                // Register 28, bit 0. The wrapper is read back at once through ToBoolean, so the
                // value just fetched decides whether any of the conductivity values below get
                // registered.
                ByteTemp = bus.F32(this.address, 28); 
                Vars.Add("LF_ON", new F32Boolean(this, ByteTemp, 28, 0, "F32(28)", SecurityLevel.Professional, SecurityLevel.Normal));
                if (Vars["LF_ON"].ToBoolean()){
                    // Four range gains at 0x79 to 0x7C, one per range named in the active-range
                    // description further down.
                    Vars.Add("Gain Conductivity Range1", new F30Double(this, 0x79, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gain Conductivity Range2", new F30Double(this, 0x7A, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gain Conductivity Range3", new F30Double(this, 0x7B, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add("Gain Conductivity Range4", new F30Double(this, 0x7C, SecurityLevel.Admin, SecurityLevel.Normal));
                    // Gradient at 0x7E. The key text itself carries the default of 0.0225, and the
                    // trailing comment gives the unit as 1/°C.
                    Vars.Add("Gradient conductivity (default 0.0225 -> water)", new F30Double(this, 0x7E, SecurityLevel.Professional, SecurityLevel.Normal));        //Gradient[1/°C]
                    Vars.Add("Cell constant conductivity (default 1.00)", new F30Double(this, 0x7F, SecurityLevel.Admin, SecurityLevel.Normal));                     //CellConstant
                    // Register 0x78 is read twice: as a double wrapper under this key, and as a
                    // string through F30_LFSensVers in the next statement.
                    Vars.Add("Conductivity Sensor SW-Version", new F30Double(this, 0x78, SecurityLevel.Professional, SecurityLevel.Normal));                          //ConSensVersion
                    // This is the only assignment of the backing field of LF_Sensor_Version.
                    this.LF_sensor_ver = bus.F30_LFSensVers(this.address, 0x78);                        
                    
                    // Register 31 is read once and wrapped three times, once at device level and
                    // once each on the "ConTc" and "ConRaw" channels. Each collection gets its own
                    // new F32Nibble, built from the same byte.
                    ByteTemp = bus.F32(this.address, 31); 
                    Vars.Add("Conductivity Sensor Active Range", new F32Nibble(this, ByteTemp, 31, false, "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)", SecurityLevel.Professional, SecurityLevel.Normal));    //ActualRange
                    Channels["ConTc"].Vars.Add("Conductivity Sensor Active Range", new F32Nibble(this, ByteTemp, 31, false, "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)", SecurityLevel.Professional, SecurityLevel.Normal));    //ActualRange       
                    Channels["ConRaw"].Vars.Add("Conductivity Sensor Active Range", new F32Nibble(this, ByteTemp, 31, false, "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)", SecurityLevel.Professional, SecurityLevel.Normal));    //ActualRange
                    
                    // Register 32 holds the compensation mode. index_to_compensationmethod turns
                    // the codes 1 to 3 from the description into labels.
                    ByteTemp = bus.F32(this.address, 32);
                    Vars.Add("Conductivity Temperature Compensation", new F32Nibble(this, ByteTemp, 32, false, "1 = Linear Temperature Compensation@25°C; 2=Linear Temperature Compensation@20°C;3=Temperature Compensation according to Norm", SecurityLevel.Professional, SecurityLevel.Normal));    //TempComp
                    // Four calibration entries at 0x81 to 0x84, one per range, each an F30Double.
                    Vars.Add("Date of Calibration Range1", new F30Double(this, 0x81, SecurityLevel.Admin, SecurityLevel.Normal));    
                    Vars.Add("Date of Calibration Range2", new F30Double(this, 0x82, SecurityLevel.Admin, SecurityLevel.Normal));    
                    Vars.Add("Date of Calibration Range3", new F30Double(this, 0x83, SecurityLevel.Admin, SecurityLevel.Normal));    
                    Vars.Add("Date of Calibration Range4", new F30Double(this, 0x84, SecurityLevel.Admin, SecurityLevel.Normal));

                    // Serial number at 0x80, which sits between the cell constant at 0x7F and the
                    // calibration entries at 0x81 to 0x84.
                    Vars.Add("SN LF", new F30Double(this, 0x80, SecurityLevel.Professional, SecurityLevel.Normal));    
                }
                // Each channel has its own try, so a missing "P2" does not stop T and TOB2 from
                // being registered.
                try {
                    // The same register pairs as in the else branch, 66/67 for P2, so P2 has the
                    // same registers whichever branch runs.
                    this.channels["P2"].Vars.Add("offset", new FZero(this,
                                                                 66,
                                                                 2,
                                                                 3,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["P2"].Vars.Add("gain", new F30Double(this,
                                                                 67,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }

                // T uses registers 72/73. Its third and fourth arguments, 8 and 9, follow the
                // register-minus-64 pattern.
                try {
                    this.channels["T"].Vars.Add("offset", new FZero(this,
                                                                 72,
                                                                 8,
                                                                 9,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["T"].Vars.Add("gain", new F30Double(this,
                                                                 73,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }

                // TOB2 uses registers 76/77. This branch does not register TOB1, which uses 74/75.
                try {
                    this.channels["TOB2"].Vars.Add("offset", new FZero(this,
                                                                 76,
                                                                 12,
                                                                 13,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["TOB2"].Vars.Add("gain", new F30Double(this,
                                                                 77,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }

            } else {
                // Without a "ConTc" channel, none of the register 1, 28, 31 or 32 reads happen,
                // and only the channel offset and gain pairs are registered.
                try {
                    this.channels["P2"].Vars.Add("offset", new FZero(this,
                                                                 66,
                                                                 2,
                                                                 3,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["P2"].Vars.Add("gain", new F30Double(this,
                                                                 67,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }

                // T uses the same 72/73 pair as in the conductivity branch.
                try {
                    this.channels["T"].Vars.Add("offset", new FZero(this,
                                                                 72,
                                                                 8,
                                                                 9,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["T"].Vars.Add("gain", new F30Double(this,
                                                                 73,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }

                // Only this branch registers TOB1, at 74/75 with 10 and 11.
                try {
                    this.channels["TOB1"].Vars.Add("offset", new FZero(this,
                                                                 74,
                                                                 10,
                                                                 11,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["TOB1"].Vars.Add("gain", new F30Double(this,
                                                                 75,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }

                // TOB2 uses 76/77 here too, so the two branches differ only by TOB1 and by the
                // conductivity values.
                try {
                    this.channels["TOB2"].Vars.Add("offset", new FZero(this,
                                                                 76,
                                                                 12,
                                                                 13,
                                                                 true,
                                                                 SecurityLevel.Normal,
                                                                 SecurityLevel.Normal
                                                                )
                                            );
                    this.channels["TOB2"].Vars.Add("gain", new F30Double(this,
                                                                 77,
                                                                 SecurityLevel.Professional,
                                                                 SecurityLevel.Professional
                                                                )
                                            );
                } catch (KeyNotFoundException) {
                }
            }

            // Checked independently of the conductivity branch. On software at (13, 35) or later
            // both keys below are added whether or not "ConTc" exists.
            if (softwareGreaterEqual(13,35)){
                byte ByteTemp;

                // Register 33, bit 0.
                ByteTemp = bus.F32(this.address, 33);     
                Vars.Add("SDI_12_available", new F32Boolean(this, ByteTemp, 33, 0, "F32(33)", SecurityLevel.Professional, SecurityLevel.Normal));

                // Unlike the other wrappers, this one takes no byte from the bus. It gets the
                // constant 0x99 twice and 20. According to its description, the value 0x99
                // switches the communication mode.
                Vars.Add("SDI_12", new F32MaskedByte(this, 0x99, 20, 0x99, "0x99 switches to SDI-12 Communication", SecurityLevel.Professional, SecurityLevel.Normal));
            }
        }

        /// <summary>
        /// Read-only access to the string captured in readConfiguration. It returns null until that
        /// conductivity branch has run with LF_ON true.
        /// </summary>
        public string LF_Sensor_Version {
            get {
                return LF_sensor_ver;
            }
        }

        /// <summary>
        /// Calculate a Hash value based on settings relevant for signing
        /// </summary>
        /// <returns></returns>
        protected override string generateHash() {
            // Builds the hash from the string forms of the five values registered in
            // readConfiguration. The five strings are concatenated in a fixed order with no
            // separator, so swapping two values changes the hash.
            string p1d_c="", p1c_c="", p1b_d="", p1b_c="", abdt="";
            
            // The lookups sit outside the try, so any exception they raise, for example when
            // readConfiguration has not run, reaches the caller instead of turning into "".
            p1d_c = this.vars["P1D_C"].ToString();
            p1c_c = this.vars["P1C_C"].ToString();
            p1b_d = this.vars["P1B_D"].ToString();
            p1b_c = this.vars["P1B_C"].ToString();
            abdt = this.vars["abdt"].ToString();
            
            try {
                string h = p1d_c + p1c_c + p1b_d + p1b_c + abdt;
                var md5 = new MD5CryptoServiceProvider();
                // Encoding.ASCII replaces any non-ASCII character with '?' before hashing. MD5
                // produces 16 bytes, which KUtil.ArrayToString formats; the Replace then removes
                // every space from that text.
                return KUtil.ArrayToString(md5.ComputeHash(Encoding.ASCII.GetBytes(h)) ).Replace(" ", "");
            } catch (Exception) {
            }
            // Reached only when building the string or hashing throws inside the try. The caller
            // receives an empty string rather than an exception.
            return "";
        }

        /// <summary>
        /// Converts an index (as returned by the device) to a baudrate
        /// </summary>
        /// <param name="index">Index as returned by the device</param>
        /// <returns>The baudrate</returns>
        public static int indexToBaudrate(byte index) {
            // Inverse of baudrateToIndex: 0 gives 9600 and 1 gives 115200. These two helpers throw
            // InvalidCastException, while the other converters throw InvalidValueException, so a
            // handler for one type does not catch the other.
            switch (index) {
                case 0:
                    return 9600;
                case 1:
                    return 115200;
                default:
                    throw new InvalidCastException("TS30_X2.indexToBaudrate -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + index);
            }
        }

        /// <summary>
        /// Converts a baudrate to an index
        /// </summary>
        /// <param name="baudrate">A baudrate</param>
        /// <returns>The index</returns>
        public static byte baudrateToIndex(int baudrate) {
            // Any rate other than exactly 9600 or 115200 throws, for example 19200. The message
            // uses the translated "invalidValue" text.
            switch (baudrate) {
                case 9600:
                    return 0;
                case 115200:
                    return 1;
                default:
                    throw new InvalidCastException("TS30_X2.BaudrateToIndex -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") +": " + baudrate);
            }
        }

        /// <summary>
        /// Converts an index (as returned by the device) to a SPA value
        /// </summary>
        /// <param name="b">Index as returned by the device</param>
        /// <returns>The SPA value</returns>
        public static int indexToSPA(byte b) {
            // SPA is 2 raised to the index, for example b = 3 gives 8. Math.Pow returns a double
            // that is cast to int, which holds the exact result for b up to 30.
            return (int)Math.Pow(2, b);
        }

        /// <summary>
        /// Converts a spa value to an index
        /// </summary>
        /// <param name="spa">A spa value</param>
        /// <returns>The index</returns>
        public static byte SPAToIndex(int spa) {
            // Takes the base-2 logarithm and casts it to byte, which truncates toward zero. A
            // value that is not a power of two, such as 12 (log2 about 3.58), gives 3.
            return (byte)Math.Log(spa, 2);
        }

        /// <summary>
        /// Converts an index (as returned by the device) to an OSR value
        /// </summary>
        /// <param name="b">Index as returned by the device</param>
        /// <param name="baudrate">The baudrate</param>
        /// <returns>The OSR value</returns>
        public static double indexToOSR(byte b, int baudrate ) {
            // 0 marks "no match": only indices 0 to 7 set a non-zero value. Any other index still
            // gives 0 after the 115200 scaling, because 0 * 0.7 = 0, and so throws below.
            double osr = 0;

            switch (b) {
                case 0: osr = 0.04; break; 
                case 1: osr = 0.07; break; 
                case 2: osr = 0.1; break; 
                case 3: osr = 0.2; break; 
                case 4: osr = 0.5; break; 
                case 5: osr = 1; break; 
                case 6: osr = 2; break; 
                case 7: osr = 4; break; 
            }
            // if the baud rate is set to 115200, multiply with factor 0.7
            if(baudrate == 115200) {
                // Example: index 3 at 115200 gives 0.2 * 0.7, about 0.14.
                osr *= 0.7;
            }

            if (osr != 0) {
                return osr;
            } else {
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
            }
        }

        /// <summary>
        /// Converts an OSR value to an index
        /// </summary>
        /// <param name="osr">The osr</param>
        /// <param name="baudrate">The baudrate</param>
        /// <returns>The index</returns>
        public static byte OSRToIndex(double osr, int baudrate ) {
            // Uses the same factor as indexToOSR, so each comparison computes exactly the double
            // that indexToOSR returns for that index and baudrate.
            double factor = 1.0;

            // see indexToOSR(...), this factor is necessary for calculating the correct index
            if (baudrate == 115200) {
                factor = 0.7;
            }

            // The comparisons are exact. An osr taken from indexToOSR with the same baudrate
            // matches, while a double written another way, such as a literal 0.14 for index 3 at
            // 115200, is not guaranteed to equal 0.2 * 0.7 and then throws.
            if (osr == 0.04 * factor) { 
                return 0;
            }
            if (osr == 0.07 * factor) { 
                return 1;
            }
            if (osr == 0.1 * factor) {
                return 2;
            }
            if (osr == 0.2 * factor) { 
                return 3;
            }
            if (osr == 0.5 * factor) { 
                return 4;
            }
            if (osr == 1 * factor) { 
                return 5;
            }
            if (osr == 2 * factor) { 
                return 6;
            }
            if (osr ==  4 * factor) {
                return 7;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Calculates a conversion time.
        /// </summary>
        /// <param name="spaIndex">The spa if parameter </param>
        /// <param name="osrIndex">The osr parameter</param>
        /// <param name="baudrate">The baudrate</param>
        /// <returns>The conversion time</returns>
        public static double getConvertTime(int spaIndex, int osrIndex, int baudrate, Transmitter trans) {
            // Both indices must be 0 to 3. Any other index returns 0 instead of throwing, unlike
            // the other converters, and trans is only dereferenced inside this check.
            if (spaIndex >= 0 && spaIndex < 4 && osrIndex >= 0 && osrIndex < 4) {
                // Each entry is 0.5 * 2^(spaIndex + osrIndex). For example, spaIndex 2 and
                // osrIndex 1 give 0.5 * 8 = 4.
                double[ , ] convTime =  {
                                            { 0.5, 1, 2, 4 },
                                            { 1,   2, 4, 8},
                                            { 2,   4, 8, 16 },
                                            { 4,   8, 16, 32 }
                                        };
                // Despite its name this is a plain factor of 1 or 2, not an exponent.
                double exponential = 1;

                // The time doubles only when both "P1" and "P2" channels exist. The earlier
                // example becomes 8, and at 115200 it becomes 8 * 0.7 = 5.6.
                if (trans.Channels.ContainsKey("P1") && trans.Channels.ContainsKey("P2")) {
                    exponential = 2;
                }


                if (baudrate == 115200) {
                    return convTime[spaIndex, osrIndex] * 0.7 * exponential;
                } else {
                    return convTime[spaIndex, osrIndex] * exponential;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Converts an index to an SPS value
        /// </summary>
        /// <param name="b">As returned by device (0x05, 0x06, 0x07)</param>
        /// <returns>The real sps value; throws if index is unknown</returns>
        public static int indexToSPS(byte b) {
            // -1 marks "no match", since every valid result is positive. Only the bytes 0x05, 0x06
            // and 0x07 give 120, 240 and 480.
            int sps = -1;

            switch (b) {
                case 0x05: sps = 120;
                    break;
                case 0x06: sps = 240;
                    break;
                case 0x07: sps = 480;
                    break;
                default: sps = -1;
                    break;
            }

            if (sps != -1) {
                return sps;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Converts index to wandlungszeit
        /// </summary>
        /// <param name="b">Index (0x05, 0x06, 0x07)</param>
        /// <returns>Wandlungszeit (8, 4, 2); throws if index is incorrect</returns>
        public static string byte_indexToWandlungszeit(byte b) {
            // Takes the same index bytes as indexToSPS. The results pair up so that rate times
            // time is 960 in each case: 120 * 8, 240 * 4 and 480 * 2.
            string wz = "";

            switch (b) {
                case 0x05:
                    wz = "8";
                    break;
                case 0x06:
                    wz = "4";
                    break;
                case 0x07:
                    wz = "2";
                    break;
                default:
                    wz = "";
                    break;
            }

            // An empty string marks "no match", since every valid result is a non-empty digit
            // string.
            if (wz != "") {
                return wz;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Zero-based counterpart of byte_indexToWandlungszeit. For i from 0 to 2 the result equals
        /// byte_indexToWandlungszeit(int_indexToSPS_Byte(i)); for example, 0 gives 0x05 and then
        /// "8".
        /// </summary>
        public static string int_indexToWandlungszeit(int i) {
            string wz = "";

            switch (i) {
                case 0:
                    wz = "8";
                    break;
                case 1:
                    wz = "4";
                    break;
                case 2:
                    wz = "2";
                    break;
                default:
                    wz = "";
                    break;
            }

            if (wz != "") {
                return wz;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Converts int index to sps_byte
        /// </summary>
        /// <param name="i">Index</param>
        /// <returns>Sps (0x05, 0x06, 0x07); throws if index is incorrect</returns>
        public static byte int_indexToSPS_Byte(int i) {
            // 0 marks "no match", since every valid result is between 0x05 and 0x07.
            byte b = 0;

            switch (i) {
                case 0:
                    b = 0x05;
                    break;
                case 1:
                    b = 0x06;
                    break;
                case 2:
                    b = 0x07;
                    break;
                default:
                    b = 0;
                    break;
            }

            if (b != 0) {
                return b;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        public static string index_to_range(byte ind)
        {
            // Accepts 0 to 4, where 0 is autorange and 1 to 4 are the four conductivity ranges.
            // These labels are fixed strings, while index_to_compensationmethod passes its labels
            // through the Translator.
            string range = "nil";

            switch(ind)
            {
                case 0:
                    range="Autorange";
                    break;
                case 1:
                    range="Range1-> 0..200uS/cm (0.2ms/cm)";
                    break;
                case 2:
                    range="Range2-> 0..2000uS/cm (2ms/cm)";
                    break;
                case 3:
                    range="Range3-> 0..20'000uS/cm (20ms/cm)";
                    break;
                case 4:
                    range="Range4-> 0..200'000uS/cm (200ms/cm)";
                    break;
            }

            // "nil" stays only when no case matched, so any index above 4 throws
            // InvalidValueException.
            if (range != "nil") {
                return range;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        public static string index_to_compensationmethod(byte ind)
        {
            // Accepts 1 to 3 only; 0 and anything above 3 throw. Each label is looked up by key,
            // with the English text as the fallback.
            string compensationmethod = "nil";

            switch(ind)
            {
                case 1:
                    compensationmethod = Translator.Instance.translate("lin_25", "Linear Temperature Compensation @25°C");
                    break;
                case 2:
                    compensationmethod = Translator.Instance.translate("lin_20", "Linear Temperature Compensation @20°C");
                    break;
                case 3:
                    compensationmethod = Translator.Instance.translate("lin_en27888", "Non-Linear Temperature Compensation (Table) @25°C");
                    break;
            }

            if (compensationmethod != "nil") {
                return compensationmethod;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Runs the base step first and then init, in the same order as the constructor, where init
        /// follows the base construction.
        /// </summary>
        public override void finishXmlDeserialisation() {
            base.finishXmlDeserialisation();
            this.init();
        }

        /// <summary>
        /// Every PChannel counts. A CChannel counts only when it has a "calculation" value whose
        /// byte is one of the six codes below; any other channel gives false.
        /// </summary>
        public override bool isPUnit(Channel  c) {
            if (c is PChannel ) {
                return true;
            }

            if ( c is CChannel  && c.Vars.ContainsKey("calculation")) {
                byte b;

                // Reached only after ContainsKey has confirmed the key, so this lookup cannot
                // miss.
                b = c.Vars["calculation"].ToByte();

                // The same six codes for which setCalcChannelUnit assigns "bar". For a CChannel,
                // isPUnit is therefore true exactly when that method would set the unit to "bar".
                switch (b) {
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

        public void setCalcChannelUnit() {
            // Needs a "CH0" channel with a "calculation" value; unlike the readers above, there is
            // no handler for a missing key here. Example: code 0x0A sets "bar" and 0x09 sets
            // "kg/m^3".
            switch (this.channels["CH0"].Vars["calculation"].ToByte()) {
                case 0x01:
                case 0x08:
                case 0x0A:
                case 0x0B:
                case 0x0C:
                case 0x0D:
                    this.channels["CH0"].Unit = "bar";
                    break;
                case 0x07:
                case 0x09:
                    this.channels["CH0"].Unit = "kg/m^3";
                    break;
                default:
                    // Any code outside the eight listed, including 0x00, gives the unit "-".
                    this.channels["CH0"].Unit = "-";
                    break;
            }
        }
    }
}
