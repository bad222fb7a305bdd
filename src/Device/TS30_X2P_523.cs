/*
 * Describes one transmitter model: a table of calculation-mode labels that depends on the firmware
 * version, bus reads that turn register values into named, access-levelled entries on the device
 * and its channels, and static converters between register codes and rates, times and labels. The
 * constructor builds the label table through init, and finishXmlDeserialisation rebuilds it the
 * same way. readSettings and readConfiguration query the bus and add entries, skipping any channel
 * whose lookup throws KeyNotFoundException. generateHash reads five entries that only
 * readConfiguration adds in this class, so it has to run after readConfiguration. readSettings
 * calls setCalcChannelUnit after CH0's calculation entry exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garviza.Communication;
using Garviza.Util;
using System.Security.Cryptography;

namespace Garviza.Device
{
    /// <summary>
    /// Device type with a pressure channel layout (P1, optional P2), a computed channel CH0, an
    /// analog output and an optional conductivity sensor. Most register reads and entries are gated
    /// by softwareGreaterEqual version checks.
    /// </summary>
    public class TS30_X2P_523 : Transmitter
    {
        /// <summary>
        /// Version text of the conductivity sensor. It is set only in readConfiguration when the
        /// ConTc channel exists and LF_ON reads true, so otherwise it stays null.
        /// </summary>
        private String LF_sensor_ver;

        /// <summary>
        /// Passes the identifying numbers and communication settings to the base class, then sets
        /// the type tag and builds the calculation label table. init runs last because its version
        /// checks and translator calls need the base state to be in place.
        /// </summary>
        public TS30_X2P_523(int dYear, int dWeek, int dClass, int dGroup, Dictionary<String, Object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig)
        {
            type = "S30X2P";
            calculations = new Dictionary<int, String>();
            init();
        }

        /// <summary>
        /// Parameterless form with all-zero identifiers and an empty communication configuration,
        /// for callers that fill the object later, such as XML deserialisation followed by
        /// finishXmlDeserialisation.
        /// </summary>
        public TS30_X2P_523() : this(0, 0, 0, 0, new Dictionary<String, Object>()) { }

        /// <summary>
        /// Rebuilds the map from calculation code to display label. Codes 0 to 6 are always
        /// present, and higher codes are added in steps as firmware version thresholds are passed.
        /// </summary>
        private void init()
        {
            // Clearing first lets this run again, for example after deserialisation, without
            // Dictionary.Add throwing on a duplicate key.
            calculations.Clear();
            calculations.Add(0, tr.translate("inactive", "inaktiv"));
            calculations.Add(1, "P1 – P2");
            calculations.Add(2, tr.translate("special", "Spezial"));
            calculations.Add(3, "Sqrt(P1)"); //Square root from P1
            calculations.Add(4, "Sqrt(P2)"); //Square root from P2
            calculations.Add(5, "Sqrt(P1 – P2)"); //Radicand = P1 – P2
            calculations.Add(6, tr.translate("special", "Spezial"));

            // The thresholds are cumulative. Firmware that passes 3.20 but not 5.51 gets codes 0
            // to 13, and code 14 appears only at 5.51 or later.
            if (softwareGreaterEqual(2, 27))
            {
                calculations.Add(7, "SF6 " + tr.translate("densitiyCalculation", "Dichteberechnung") + " (Beattie Bridgeman)"); //SF6 density calculation (Beattie Bridgeman)
                calculations.Add(8, "SF6 " + tr.translate("pressureAt20degrees", "Druck bei 20°C") + " (Beattie Bridgeman)"); //SF6 pressure at 20 C° (Beattie Bridgeman)
            }
            if (softwareGreaterEqual(2, 40))
            {
                calculations.Add(9, "SF6 " + tr.translate("densitiyCalculation", "Dichteberechnung") + " (Dr. Döring)"); //SF6 density calculation (Dr. Döring)
                calculations.Add(10, "SF6 " + tr.translate("pressureAt20degrees", "Druck bei 20°C") + " (Dr. Döring)"); //SF6 pressure at 20 C° (Dr. Döring)
                calculations.Add(11, "|P1|");
                calculations.Add(12, "|P1 – P2|");
            }
            if (softwareGreaterEqual(3, 20))
            {
                calculations.Add(13, tr.translate("basisPressureCompensatedDeviationPressure", "Basisdruckkompensierter Differenzdruck DACS3: Internes Baro"));
            }
            if (softwareGreaterEqual(5, 51)) {
                calculations.Add(14, tr.translate("curveFittingToPoints", "Kurvenanpassung mit Geraden"));
            }
        }

        /// <summary>
        /// Reads runtime settings over the bus and adds one entry per setting to the device's vars
        /// or to a channel's Vars. Each entry keeps the register location plus a read and a write
        /// security level.
        /// </summary>
        public override void readSettings(GarvizaProtocoll bus)
        {

            #region F100
            // F100 block 0 holds the serial settings. The array is read once and shared by three
            // entries, two of which take single bits.
            Byte[] F100 = bus.F100(address, 0);
            // Older firmware gets no baudrate or parity entries at all, so any code that looks
            // them up must allow for their absence.
            if (softwareGreaterEqual(2, 40))
            {
                vars.Add(/*Baudrate*/"baudrate", new F100Nibble(this, F100[1], 0, 1, false,
                    /*0 = 9600 Baud; 1 = 115200 Baud*/ "0 = 9600 Baud; 1 = 115200 Baud",
                    SecurityLevel.Professional, SecurityLevel.Normal));
                vars.Add(/*Parity enabled/disabled*/"parity", new F100Boolean(this, F100, 0, 1, 4,
                    SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add(/*Even - Odd parity*/"evenParity", new F100Boolean(this, F100, 0, 1, 5,
                    SecurityLevel.Admin, SecurityLevel.Professional));
            }
            #endregion
            Byte tempVal;
            #region F32 adaptive filter, temp filter
            // Both filter flags are bits 0 and 1 of the same F32 register 7 byte, so a single bus
            // read serves both entries.
            if (softwareGreaterEqual(19, 20))
            {
                tempVal = bus.F32(address, 7);
                vars.Add(/*Adaptiv Filter*/"adaptiveFilter", new F32Boolean(this, tempVal, 7, 0,
                    SecurityLevel.Admin, SecurityLevel.Professional));
                vars.Add(/*Temp Low Pass filter enabled/disabled*/"tempLowPasFilterEnabled", new F32Boolean(this, tempVal, 7, 1,
                    SecurityLevel.Admin, SecurityLevel.Professional));
            }
            #endregion
            #region F32 conversion speed
            if (softwareGreaterEqual(19, 20))
            {
                tempVal = bus.F32(address, 15);
                vars.Add(/*Conversionzeit MS5803-14BA*/"ConversionSpeedADC", new F32Byte(this, tempVal, 15,
                    SecurityLevel.Admin, SecurityLevel.Normal));
            }
            #endregion

            #region F100 calculation
            // The F100 variable is reused for block 2. After this line the earlier block 0 array
            // is no longer referenced here.
            F100 = bus.F100(address, 2);
            // Either branch registers the same calculation entry. A missing CH0 channel is
            // swallowed, so the device simply has no calculation entry.
            if (softwareGreaterEqual(5, 24))
            {
                try
                {
                    channels["CH0"].Vars.Add(/*Berechnung*/"calculation", new FByte(this, F100, 2, 2,
                        SecurityLevel.Professional, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel 0*/}
            }
            else
            {
                try
                {
                    channels["CH0"].Vars.Add(/*Berechnung*/"calculation", new FByte(this, F100, 2, 2,
                        SecurityLevel.Professional, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel 0*/}
            }

            // Sets CH0's unit from the calculation code that was just read. It has to come after
            // the entry above is added because it reads it back.
            setCalcChannelUnit();
            #endregion

            #region F32 lowpasFilter
            if (softwareGreaterEqual(19, 20))
            {
                tempVal = bus.F32(address, 4);
                vars.Add(/*Tiefpassfilter*/"lowPasFilter", new F32Nibble(this, tempVal, 4, true,
                    /*xn = ((2^Tiefpassfilter-1)*xn-1+xn)/(2^Tiefpassfilter)*/ "Pn+1 = ((2^lowPasFilter-1)*Pn-1+Pn)/(2^lowPasFilter)",
                    SecurityLevel.Professional, SecurityLevel.Normal));
            }
            #endregion

            #region F30
            // All entries in this block go on CH0, so a missing CH0 throws at the first lookup and
            // none of them is added.
            try
            {
                /*Berechnung Schwelle*/
                channels["CH0"].Vars.Add("threshold", new F30Double(this, (byte)53, SecurityLevel.Professional, SecurityLevel.Normal));
                /*Berechnung Offset*/
                channels["CH0"].Vars.Add("offset", new F30Double(this, (byte)70, SecurityLevel.Admin, SecurityLevel.Admin));
                /*Berechnung Gain*/
                channels["CH0"].Vars.Add("gain", new F30Double(this, (byte)71, SecurityLevel.Normal, SecurityLevel.Normal));
                /*Berechnung Messbereich min.*/
                channels["CH0"].Vars.Add("minValue", new F30Double(this, (byte)90, SecurityLevel.Professional, SecurityLevel.Normal));
                /*Berechnung Messbereich max.*/
                channels["CH0"].Vars.Add("maxValue", new F30Double(this, (byte)91, SecurityLevel.Professional, SecurityLevel.Normal));
                /*Berechnung Kennlinie X's 1..8*/
                channels["CH0"].Vars.Add("cvx1", new F30Double(this, (byte)140, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx2", new F30Double(this, (byte)141, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx3", new F30Double(this, (byte)142, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx4", new F30Double(this, (byte)143, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx5", new F30Double(this, (byte)144, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx6", new F30Double(this, (byte)145, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx7", new F30Double(this, (byte)146, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvx8", new F30Double(this, (byte)147, SecurityLevel.Normal, SecurityLevel.Normal));
                /*Berechnung Kennlinie Y's 1..8*/
                channels["CH0"].Vars.Add("cvy1", new F30Double(this, (byte)148, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy2", new F30Double(this, (byte)149, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy3", new F30Double(this, (byte)150, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy4", new F30Double(this, (byte)151, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy5", new F30Double(this, (byte)152, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy6", new F30Double(this, (byte)153, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy7", new F30Double(this, (byte)154, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["CH0"].Vars.Add("cvy8", new F30Double(this, (byte)155, SecurityLevel.Normal, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {/*Ignore, no Channel 0*/}
            #endregion

            #region F30 ... P1
            // Offset and gain for P1 are added together or not at all, because a missing P1 throws
            // before the first Add.
            try
            {
                channels["P1"].Vars.Add(/*Messbereich P1 Offset*/"offset", new FZero(this, (byte)64,
                    0, 1, true,
                    SecurityLevel.Normal, SecurityLevel.Normal));

                channels["P1"].Vars.Add(/*Messbereich P1 Gain*/"gain", new F30Double(this, (byte)65,
                    SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException)
            {/*Ignore, no channel P1*/}
            #endregion
            #region F30 ... P2
            // The FZero object is built before the channel lookup, so it is created even when P2
            // is missing and is then discarded in the catch.
            F30Double f30;

            try
            {
                f30 = new FZero(this, (byte)66, 2, 3, true, SecurityLevel.Normal, SecurityLevel.Normal);
                channels["P2"].Vars.Add("offset", f30);
                channels["P2"].Vars.Add("gain", new F30Double(this, (byte)67, SecurityLevel.Professional, SecurityLevel.Professional));
            }
            catch (KeyNotFoundException)
            {/*Ignore, no channel P2*/}
            #endregion

            #region F30 ... Userwerte
            // The twelve user values sit on the device rather than a channel, at consecutive F30
            // indices 100 to 111 in step with the name suffixes 1 to 12, so there is no try around
            // them.
            Vars.Add("userValue 1", new F30Double(this, (byte)100, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 2", new F30Double(this, (byte)101, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 3", new F30Double(this, (byte)102, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 4", new F30Double(this, (byte)103, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 5", new F30Double(this, (byte)104, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 6", new F30Double(this, (byte)105, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 7", new F30Double(this, (byte)106, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 8", new F30Double(this, (byte)107, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 9", new F30Double(this, (byte)108, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 10", new F30Double(this, (byte)109, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 11", new F30Double(this, (byte)110, SecurityLevel.Normal, SecurityLevel.Normal));
            Vars.Add("userValue 12", new F30Double(this, (byte)111, SecurityLevel.Normal, SecurityLevel.Normal));
            #endregion


        }

        /// <summary>
        /// Creates the two pseudochannels, then adds configuration entries for analog output,
        /// reference values, the conductivity sensor, temperature channels and SDI-12 as far as
        /// firmware and the channel set allow.
        /// </summary>
        public override void readConfiguration(GarvizaProtocoll bus)
        {
            Byte[] F100;
            Byte tempVal;

            #region instanzieren Channel
            /*Pseudochannel Analog 1*/
            AChannel achannel1 = new AChannel(this);
            // The Number is set before the channel is stored because the channel is keyed by its
            // Name.
            achannel1.Number = Channel.ChannelNameToNr("Analog 1");
            Channels.Add(achannel1.Name, achannel1);

            /*Pseudochannel Ch0*/
            CChannel cchannel0 = new CChannel(this);
            cchannel0.Number = Channel.ChannelNameToNr("Ch0");
            Channels.Add(cchannel0.Name, cchannel0);
            #endregion

            #region Analog 1
            // From firmware 18.43 the analog source and unit come from F32 register 9. The two
            // entries read bit 4 and the masked value of the same byte. Older firmware reads only
            // the source bit from F100 block 3.
            if (softwareGreaterEqual(18, 43))
            {
                tempVal = bus.F32(this.address, 9);
                achannel1.Vars.Add(/*Auswahl Analogausgabe*/"analogueSourceChannel",
                    new F32Boolean(this, tempVal, 9, 4,
                        /* F32 (9) 0 = CH0; 1 = P1 */"F32(9) 0 = CH0; 1 = P1", SecurityLevel.Admin, SecurityLevel.Normal));

                achannel1.Vars.Add(/*Unit*/"unit",
                    new F32MaskedByte(this, tempVal, 9, 3,
                        /* 1 = mA; 2=V */"1 = mA; 2=V", SecurityLevel.Admin, SecurityLevel.Normal));
            }
            else
            {
                F100 = bus.F100(this.address, 3);
                achannel1.Vars.Add("analogueSourceChannel",
                    new F100Boolean(this, F100, 3, 4, 4, /*0 = CH0; 1 = P1*/"0 = CH0; 1 = P1", SecurityLevel.Admin, SecurityLevel.Normal));
            }

            // These lookups succeed only if the pseudochannel created above was stored under the
            // key "Analog 1". Otherwise the catch skips all six entries together.
            try
            {
                channels["Analog 1"].Vars.Add(/*Messbereich Analog 1 Offset*/"offset", new F30Double(this, (byte)68, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add(/*Messbereich Analog 1 Gain*/"gain", new F30Double(this, (byte)69, SecurityLevel.Normal, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add(/*Messbereich Analog 1 Min.Wert des gemessenen Drucks für den Minimalen Ausgabestrom*/"pressureMinSignal", new F30Double(this, (byte)92, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add(/*Messbereich Analog 1 Max.Wert des gemessenen Drucks für den Maximalen Ausgabestrom*/"pressureMaxSignal", new F30Double(this, (byte)93, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add(/*Messbereich Analog 1 Minimaler Ausgabestrom*/"analogueMinSignal", new F30Double(this, (byte)94, SecurityLevel.Admin, SecurityLevel.Normal));
                channels["Analog 1"].Vars.Add(/*Messbereich Analog 1 Maximaler Ausgabestrom*/"analogueMaxSignal", new F30Double(this, (byte)95, SecurityLevel.Admin, SecurityLevel.Normal));
            }
            catch (KeyNotFoundException)
            {/*Ignore, no Channel Analog1*/}
            #endregion

            #region Normzustand
            // These five entries are the exact inputs of generateHash, and it looks them up by the
            // same names.
            vars.Add(/*Temperaturabgleich Messwert für Druckabgleich Drucksensor HI*/"P1D_C", new F30Double(this, (byte)21, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add(/*Temperaturabgleich Messwert für Druckabgleich Drucksensor LO*/"P1C_C", new F30Double(this, (byte)25, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add(/*Temperaturabgleich Messwert für Druckabgleich barometrischen Drucksensor LO*/"P1B_D", new F30Double(this, (byte)28, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add(/*Temperaturabgleich Messwert für Druckabgleich barometrischen Drucksensor LO*/"P1B_C", new F30Double(this, (byte)29, SecurityLevel.Admin, SecurityLevel.Normal));
            vars.Add(/*Abstand barometrischer Drucksensor*/"abdt", new F30Double(this, (byte)99, SecurityLevel.Admin, SecurityLevel.Normal));
            #endregion

            #region Conductivity Sensor
            // The presence of a ConTc channel decides which temperature layout follows: T and TOB2
            // with offset and gain here, or T, TOB1 and TOB2 with offset only in the else branch.
            if (Channels.ContainsKey("ConTc"))
            {
                #region F32 conductivity settings
                tempVal = bus.F32(address, 1);
                // Both names expose bit 7 of the same F32 register 1 byte. They differ only in
                // their read security level, Admin against Professional.
                Vars.Add(/*Leitfähigkeitssensor vorhanden*/"Conductivity Sensor", new F32Boolean(this, tempVal, 1, 7, "F32(1)", SecurityLevel.Admin, SecurityLevel.Normal));
                Vars.Add(/*Leitfähigkeitssensor vorhanden*/"LF_Available", new F32Boolean(this, tempVal, 1, 7, "F32(1)", SecurityLevel.Professional, SecurityLevel.Normal));

                tempVal = bus.F32(this.address, 28);
                Vars.Add(/*Leitfähigkeitsmessung ein*/"LF_ON", new F32Boolean(this, tempVal, (byte)28, 0, "F32(28)", SecurityLevel.Professional, SecurityLevel.Normal));

                // Checks the LF_ON entry just built from register 28, so the branch follows the
                // device's current measurement switch and not an older value.
                if (Vars["LF_ON"].ToBoolean())
                {
                    Vars.Add(/*Leitfähigkeitssensor Verstärkung Bereich1*/"Gain Conductivity Range1", new F30Double(this, (byte)121, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Leitfähigkeitssensor Verstärkung Bereich2*/"Gain Conductivity Range2", new F30Double(this, (byte)122, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Leitfähigkeitssensor Verstärkung Bereich3*/"Gain Conductivity Range3", new F30Double(this, (byte)123, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Leitfähigkeitssensor Verstärkung Bereich4*/"Gain Conductivity Range4", new F30Double(this, (byte)124, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Leitfähigkeitsgefälle*/"Gradient conductivity (default 0.0225 -> water)", new F30Double(this, (byte)126, SecurityLevel.Professional, SecurityLevel.Normal));
                    Vars.Add(/*Zellenkonstante*/"Cell constant conductivity (default 1.00)", new F30Double(this, (byte)127, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Leitfähigkeitssensor SW-Version*/"Conductivity Sensor SW-Version", new F30Double(this, (byte)120, SecurityLevel.Professional, SecurityLevel.Normal));
                    // This is a separate bus call from the F30Double entry for index 120 above,
                    // and its text result is kept in LF_sensor_ver for LF_Sensor_Version.
                    LF_sensor_ver = bus.F30_LFSensVers(this.address, 120);

                    tempVal = bus.F32(address, 31);
                    Vars.Add(/*Leitfähigkeitssensor aktiver Bereich*/"Conductivity Sensor Active Range", new F32Nibble(this, tempVal, 31, false,
                        /*1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)*/ "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)",
                        SecurityLevel.Professional, SecurityLevel.Normal));
                    // The same register 31 byte, read once, becomes three separate entries: one on
                    // the device, one on ConTc and one on ConRaw.
                    Channels["ConTc"].Vars.Add(/*Leitfähigkeitssensor aktiver Bereich*/"Conductivity Sensor Active Range", new F32Nibble(this, tempVal, 31, false,
                        /*1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)*/ "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)",
                        SecurityLevel.Professional, SecurityLevel.Normal));
                    Channels["ConRaw"].Vars.Add(/*Leitfähigkeitssensor aktiver Bereich*/"Conductivity Sensor Active Range", new F32Nibble(this, tempVal, 31, false,
                        /*1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)*/ "1 = Range1(0..0.2mS/cm); 2 = Range2(0..2mS/cm); Range3(0..20mS/cm); Range4(0..200mS/cm)",
                        SecurityLevel.Professional, SecurityLevel.Normal));

                    tempVal = bus.F32(this.address, 32);
                    Vars.Add(/*Leitfähigkeitssensor Art der Temperaturkompensation*/"Conductivity Temperature Compensation", new F32Nibble(this, tempVal, 32, false,
                        /*1 = Linear Temperature Compensation@25°C; 2=Linear Temperature Compensation@20°C;3=Temperature Compensation according to Norm*/"1 = Linear Temperature Compensation@25°C; 2=Linear Temperature Compensation@20°C;3=Temperature Compensation according to Norm",
                        SecurityLevel.Professional, SecurityLevel.Normal));

                    Vars.Add(/*Kalibrierdatum Bereich1*/"Date of Calibration Range1", new F30Double(this, (byte)129, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Kalibrierdatum Bereich2*/"Date of Calibration Range2", new F30Double(this, (byte)130, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Kalibrierdatum Bereich3*/"Date of Calibration Range3", new F30Double(this, (byte)131, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Kalibrierdatum Bereich4*/"Date of Calibration Range4", new F30Double(this, (byte)132, SecurityLevel.Admin, SecurityLevel.Normal));
                    Vars.Add(/*Seriennummer*/"SN LF", new F30Double(this, (byte)128, SecurityLevel.Professional, SecurityLevel.Normal));
                }
                #endregion

                #region F30 temp
                // T and TOB2 sit in separate try blocks, so a missing T does not stop TOB2 from
                // getting its entries.
                try
                {
                    /*Temperaturabgleich Offset*/
                    channels["T"].Vars.Add("offset", new FZero(this, (byte)72, 8, 9, true, SecurityLevel.Normal, SecurityLevel.Normal));
                    /*Temperaturabgleich Gain*/
                    channels["T"].Vars.Add("gain", new F30Double(this, (byte)73, SecurityLevel.Professional, SecurityLevel.Professional));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel T*/}
                try
                {
                    /*Temperaturabgleich Offset*/
                    channels["TOB2"].Vars.Add("offset", new FZero(this, (byte)76, 12, 13, true, SecurityLevel.Normal, SecurityLevel.Normal));
                    /*Temperaturabgleich Gain*/
                    channels["TOB2"].Vars.Add("gain", new F30Double(this, (byte)77, SecurityLevel.Professional, SecurityLevel.Professional));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel TOB2*/}
                #endregion
            }
            else
            {
                #region F30 temps
                // In this branch each temperature channel gets only an offset, and each sits in
                // its own try so any subset of T, TOB1 and TOB2 works.
                try
                {
                    /*Temperaturabgleich Offset*/
                    channels["T"].Vars.Add("offset", new FZero(this, (byte)72, 8, 9, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel T*/}
                try
                {
                    /*Temperaturabgleich Offset*/
                    channels["TOB1"].Vars.Add("offset", new FZero(this, (byte)74, 10, 11, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel TOB1*/}
                try
                {
                    /*Temperaturabgleich Offset*/
                    channels["TOB2"].Vars.Add("offset", new FZero(this, (byte)76, 12, 13, true, SecurityLevel.Normal, SecurityLevel.Normal));
                }
                catch (KeyNotFoundException)
                {/*Ignore, no Channel TOB2*/}
                #endregion
            }
            #endregion
            #region SDI_12
            // From firmware 13.35 bit 0 of F32 register 33 reports whether SDI-12 is available,
            // and a register 20 entry is added.
            if (softwareGreaterEqual(13, 35))
            {
                #region F32 SDI_12 available
                tempVal = bus.F32(address, 33);
                Vars.Add(/*SDI_12 vorhanden*/"SDI_12_available", new F32Boolean(this, tempVal, 33, 0, "F32(33)", SecurityLevel.Professional, SecurityLevel.Normal));
                #endregion
                #region F20 ReadWrite SDI_12

                // The value comes from the constant 0x99 and is not read from the bus, and the
                // same constant is passed as the mask.
                Vars.Add(/*SDI 12*/"SDI_12", new F32MaskedByte(this, (byte)0x99, 20, (byte)0x99, /*0x99 schaltet auf SDI-12 Kommunikation um*/"0x99 switches to SDI-12 Communication", SecurityLevel.Professional, SecurityLevel.Normal));
                #endregion
            }
            #endregion

        }

        /// <summary>
        /// Read-only access to LF_sensor_ver. It returns null unless readConfiguration reached the
        /// conductivity branch with LF_ON set.
        /// </summary>
        public String LF_Sensor_Version
        {
            get
            {
                return LF_sensor_ver;
            }
        }

        /// <summary>
        /// Builds a fingerprint of the five reference values: their text forms are concatenated,
        /// MD5 is taken over the ASCII bytes, and the bytes are turned to text with spaces removed.
        /// </summary>
        protected override String generateHash()
        {
            /*Hash Value*/
            String hash = "";
            String p1d_c = "";
            String p1c_c = "";
            String p1b_d = "";
            String p1b_c = "";
            String abdt = "";

            // These lookups are outside the try, so a missing entry throws here instead of
            // producing the empty result.
            p1d_c = vars["P1D_C"].ToString();
            p1c_c = vars["P1C_C"].ToString();
            p1b_d = vars["P1B_D"].ToString();
            p1b_c = vars["P1B_C"].ToString();
            abdt = vars["abdt"].ToString();

            // The values are joined with no separator, so only their order and text matter. Any
            // exception while hashing leaves hash at its empty initial value.
            try
            {
                String joined = p1d_c + p1c_c + p1b_d + p1b_c + abdt;
                // ASCII encoding maps characters outside that range to a replacement byte, so two
                // values differing only in such characters give the same hash.
                hash = KUtil.ArrayToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(joined))).Replace(" ", "");
            }
            catch (Exception)
            {/*return empty String*/}
            return hash;
        }

        /// <summary>
        /// Maps the stored baud index back to a rate: 0 gives 9600 and 1 gives 115200. Any other
        /// index throws with a translated message that includes the value.
        /// </summary>
        public static int indexToBaudrate(byte index)
        {
            switch (index)
            {
                case 0: return 9600;
                case 1: return 115200;
                default: throw new InvalidCastException("TS30_X2P.indexToBaudrate -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + index);
            }
        }

        /// <summary>
        /// Inverse of indexToBaudrate, for example 115200 gives 1. Any rate other than the two
        /// supported ones throws.
        /// </summary>
        public static byte baudrateToIndex(int baudrate)
        {
            switch (baudrate)
            {
                case 9600: return 0;
                case 115200: return 1;
                default: throw new InvalidCastException("TS30_X2P.BaudrateToIndex -> " + Translator.Instance.translate("invalidValue", "Ungültiger Wert") + ": " + baudrate);
            }
        }

        /// <summary>
        /// Treats the index as a power of two, for example 3 gives 8.
        /// </summary>
        public static int indexToSPA(byte b)
        {
            return (int)Math.Pow(2, b);
        }

        /// <summary>
        /// Log base 2 cast to byte, which drops the fraction. For example 10 gives about 3.32,
        /// which becomes 3, so rates that are not powers of two do not round-trip through
        /// indexToSPA.
        /// </summary>
        public static byte SPAToIndex(int spa)
        {
            return (byte)Math.Log(spa, 2);
        }

        /// <summary>
        /// Looks up codes 0 to 7 and scales by 0.7 at 115200 baud. For example, code 5 at 115200
        /// gives 1.0 × 0.7 = 0.7. An unknown code leaves ret at 0.
        /// </summary>
        public static double indexToOSR(byte b, int baudrate)
        {
            double ret = 0;
            switch (b)
            {
                case 0: ret = 0.04; break;
                case 1: ret = 0.07; break;
                case 2: ret = 0.1; break;
                case 3: ret = 0.2; break;
                case 4: ret = 0.5; break;
                case 5: ret = 1.0; break;
                case 6: ret = 2.0; break;
                case 7: ret = 4.0; break;
            }

            // This scaling is applied to every code, so the value table holds the 9600-baud
            // figures.
            if (baudrate == 115200)
            {
                ret *= 0.7;
            }

            // Every table value is nonzero, so a zero here means the code matched no case, and the
            // method throws.
            if (ret != 0)
            {
                return ret;
            }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert")); //invalid value
        }

        /// <summary>
        /// Reverses indexToOSR by exact double comparison against each table value times the same
        /// 0.7 factor. For example, OSRToIndex(2.0, 9600) returns 6, and a value matching no entry
        /// throws.
        /// </summary>
        public static byte OSRToIndex(double osr, int baudrate)
        {
            double multiplier = 1;
            if (baudrate == 115200)
            {
                multiplier = 0.7;
            }
            if (osr == 0.04 * multiplier) { return 0; }
            if (osr == 0.07 * multiplier) { return 1; }
            if (osr == 0.1 * multiplier) { return 2; }
            if (osr == 0.2 * multiplier) { return 3; }
            if (osr == 0.5 * multiplier) { return 4; }
            if (osr == 1.0 * multiplier) { return 5; }
            if (osr == 2.0 * multiplier) { return 6; }
            if (osr == 4.0 * multiplier) { return 7; }

            throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
        }

        /// <summary>
        /// Returns a table entry chosen by the two indices, doubled when the transmitter has both
        /// P1 and P2, and scaled by 0.7 at 115200 baud. For example, spa 2 and osr 1 give 4.0, then
        /// 8.0 with both channels, then about 5.6 at 115200.
        /// </summary>
        public static double getConvertTime(int spaIndex, int osrIndex, int baudrate, Transmitter trans)
        {
            // The table has only four rows and four columns, so indices from 4 upward, which
            // indexToOSR otherwise accepts, yield 0 here instead of an exception.
            if (spaIndex < 0 || spaIndex >= 4 || osrIndex < 0 || osrIndex >= 4)
            {
                return 0;
            }

            Double[,] l = {
                             {0.5, 1.0, 2.0, 4.0},
                             {1.0, 2.0, 4.0, 8.0},
                             {2.0, 4.0, 8.0, 16.0},
                             {4.0, 8.0, 16.0, 32.0},
                         };
            Double multi = 1.0;

            // Checks for both channels by key on the given transmitter, not on this instance. A
            // device with only P1 keeps the factor at 1.
            if (trans.Channels.ContainsKey("P1") && trans.Channels.ContainsKey("P2")) multi = 2.0;

            if (baudrate == 115200)
            {
                return l[spaIndex, osrIndex] * 0.7 * multi;
            }
            return l[spaIndex, osrIndex] * multi;
        }

        /// <summary>
        /// Maps the listed codes to rates and throws for every other code. Codes 22 and 41 both
        /// give 2400, so a rate cannot be turned back into a single code.
        /// </summary>
        public static int indexToSPS(byte b)
        {
            int ret = -1;

            switch (b)
            {
                case 0: ret = 0; break; //smallest convert time
                case 5: ret = 120; break;
                case 6: ret = 240; break;
                case 7: ret = 480; break;
                case 21: ret = 1000; break;
                case 22: ret = 2400; break;
                case 23: ret = 4800; break;
                case 24: ret = 9600; break;
                case 25: ret = 19200; break;
                case 37: ret = 125; break;
                case 38: ret = 300; break;
                case 39: ret = 600; break;
                case 40: ret = 1200; break;
                case 41: ret = 2400; break;
                default: ret = -1; break;
            }
            // -1 is the not-found marker. No listed code maps to -1, and code 0 maps to 0, which
            // still counts as valid.
            if (ret != -1)
            {
                return ret;
            }
            else
            {
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
            }
        }

        /// <summary>
        /// Same code set as indexToSPS but returns text. Each entry for codes 5 to 41 equals 1000
        /// divided by that code's indexToSPS rate, for example code 5 gives 1000 / 120 ≈ 8.3333.
        /// </summary>
        public static String byte_indexToWandlungszeit(byte b)
        {
            String ret = "";
            switch (b)
            {
                case 0: ret = "guess what"; break; //smallest convert time
                case 5: ret = "8.3333"; break;
                case 6: ret = "4.1667"; break;
                case 7: ret = "2.0833"; break;
                case 21: ret = "1.0"; break;
                case 22: ret = "0.41667"; break;
                case 23: ret = "0.20833"; break;
                case 24: ret = "0.10417"; break;
                case 25: ret = "0.052083"; break;
                case 37: ret = "8.0"; break;
                case 38: ret = "3.3333"; break;
                case 39: ret = "1.6667"; break;
                case 40: ret = "0.83333"; break;
                case 41: ret = "0.41667"; break;
                default: ret = ""; break;
            }
            // An empty string marks an unknown code. Code 0 has a non-empty entry, so it does not
            // throw.
            if (ret != "")
            {
                return ret;
            }
            else
            {
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
            }
        }

        //returns range which is set in poll data ( 0 to 4 )
        public static String index_to_range(byte ind)
        {
            // "nil" marks an unmatched index. Codes 0 to 4 return text and anything above 4
            // throws.
            String ret = "nil";
            switch (ind)
            {
                case 0: ret = "Autorange"; break;
                case 1: ret = "Range1-> 0..200uS/cm (0.2ms/cm)"; break;
                case 2: ret = "Range2-> 0..2000uS/cm (2ms/cm)"; break;
                case 3: ret = "Range3-> 0..20'000uS/cm (20ms/cm)"; break;
                case 4: ret = "Range4-> 0..200'000uS/cm (200ms/cm)"; break;
            }
            if (ret != "nil")
            {
                return ret;
            }
            else
            {
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
            }
        }

        //returns method which is set in poll data (1 to 3)
        public static String index_to_compensationmethod(byte ind)
        {
            // Only codes 1 to 3 have labels, each passed through the translator. Code 0 and
            // anything above 3 throw.
            String ret = "nil";
            switch (ind)
            {
                case 1: ret = Translator.Instance.translate("lin_25", "Linear Temperature Compensation @25°C"); break;
                case 2: ret = Translator.Instance.translate("lin_20", "Linear Temperature Compensation @20°C"); break;
                case 3: ret = Translator.Instance.translate("lin_en27888", "Non-Linear Temperature Compensation (Table) @25°C"); break;
            }
            if (ret != "nil")
            {
                return ret;
            }
            else
            {
                throw new InvalidValueException(Translator.Instance.translate("invalidValue", "Ungültiger Wert"));
            }
        }

        /// <summary>
        /// Deserialisation does not run the constructor's init, so the labels are rebuilt here once
        /// the base class has restored its state.
        /// </summary>
        public override void finishXmlDeserialisation()
        {
            base.finishXmlDeserialisation();
            // Running init after the base call lets the version checks use the restored firmware
            // version.
            init();
        }

        /// <summary>
        /// A channel counts as pressure if it is a PChannel, or if it is a CChannel whose
        /// calculation code is one of the codes that setCalcChannelUnit labels bar. Anything else,
        /// including a CChannel without a calculation entry, returns false.
        /// </summary>
        public override bool isPUnit(Channel c)
        {
            if (c is PChannel)
            {
                return true;
            }
            else if ((c is CChannel) && c.Vars.ContainsKey("calculation"))
            {
                Byte calc = c.Vars["calculation"].ToByte();
                // The code is read as a byte. For example, code 7 returns false here, and
                // setCalcChannelUnit gives it kg/m^3.
                return calc == 1 || calc == 8 || calc == 10 || calc == 11 || calc == 12 || calc == 13;
            }
            return false;
        }

        /// <summary>
        /// Reads CH0's calculation code and writes CH0's Unit. The indexer lookups require both CH0
        /// and its calculation entry to exist, which readSettings guarantees only when CH0 is
        /// present.
        /// </summary>
        public void setCalcChannelUnit()
        {
            // Codes 1, 8, 10, 11, 12 and 13 give bar, and 7 and 9 give kg/m^3. Every other code
            // gets "-".
            switch (channels["CH0"].Vars["calculation"].ToByte())
            {
                case 1 :
                case 8 :
                case 10 :
                case 11 :
                case 12 : 
                case 13 :
                    { channels["CH0"].Unit = "bar"; break; }
                case 7 : 
                case 9 : 
                    { channels["CH0"].Unit = "kg/m^3"; break; }
                default:
                    { channels["CH0"].Unit = "-"; break; }
            }
        }
    }
}
