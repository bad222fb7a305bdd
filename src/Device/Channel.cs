using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Garviza.Communication;
using Garviza.Measurement;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// One measuring channel of a transmitter. Its name follows from its number and the
    /// transmitter; a measurement asks the transmitter with F73 for the value of that number.
    /// </summary>
    public class Channel : IConnection
    {
        /// <summary>
        /// the translator
        /// </summary>
        internal Translator tr;
        /// <summary>
        /// the transmitter this channel belongs to
        /// </summary>
        protected Transmitter measureDevice;
        /// <summary>
        /// the channel number on the transmitter
        /// </summary>
        protected int number;
        /// <summary>
        /// the unit of the measured values
        /// </summary>
        protected string unit;
        /// <summary>
        /// the variables of this channel, ordered by their name
        /// </summary>
        protected Dictionary<string, TVar> vars;
        /// <summary>
        /// the serialisable form of vars (XmlSerializer can't write a dictionary)
        /// </summary>
        protected List<DictionaryEntry> varsDict;
        /// <summary>
        /// the settings of the channel
        /// </summary>
        protected Settings settings;

        /// <summary>
        /// The name follows from the number and the transmitter's alternative names, so a set is
        /// ignored.
        /// </summary>
        public string Name
        {
            get { return channelNrToStr(number, measureDevice); }
            set { }
        }

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        [XmlIgnore]
        public Dictionary<string, TVar> Vars
        {
            get { return vars; }
            set { vars = value; }
        }

        /// <summary>
        /// This Property is needed for XmlSerialisation of the vars Attribute.
        /// </summary>
        public List<DictionaryEntry> VarList
        {
            get { return varsDict; }
            set { varsDict = value; }
        }

        public Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        [XmlIgnore]
        public Transmitter Trans
        {
            get { return measureDevice; }
            set { measureDevice = value; }
        }

        [XmlIgnore]
        public IDevice MeasureDevice
        {
            get { return measureDevice; }
        }

        /// <summary>
        /// The line of the transmitter, null while it has none (e.g. a recovered measurement).
        /// </summary>
        [XmlIgnore]
        public ICommunication Connection
        {
            get
            {
                if (measureDevice == null || measureDevice.GarvizaCom == null)
                {
                    return null;
                }
                return measureDevice.GarvizaCom.Com;
            }
        }

        /// <summary>
        /// For the XmlSerializer.
        /// </summary>
        public Channel()
        {
            tr = Translator.Instance;
            vars = new Dictionary<string, TVar>();
            varsDict = new List<DictionaryEntry>();
            settings = new Settings();
            unit = "";
        }

        public Channel(Transmitter trans)
            : this()
        {
            measureDevice = trans;
        }

        /// <summary>
        /// Measures with the line set up for this transmitter.
        /// </summary>
        /// <returns>Messergebnis (mit Zeitstempel)</returns>
        public virtual MeasureData Measure()
        {
            return Measure(true);
        }

        /// <summary>
        /// Asks the transmitter with F73 for the value of this channel while holding the line.
        /// </summary>
        /// <param name="config">set the line up for this transmitter first</param>
        /// <returns>Messergebnis (mit Zeitstempel)</returns>
        public virtual MeasureData Measure(bool config)
        {
            lock (measureDevice.GarvizaCom.Com)
            {
                if (config)
                {
                    measureDevice.configCom();
                }
                double value = measureDevice.GarvizaCom.F73(measureDevice.Address, (byte)number);
                return new MeasureData(DateTime.Now, value);
            }
        }

        /// <summary>
        /// The number format of the values.
        /// </summary>
        public virtual string getFormat()
        {
            return "F3";
        }

        /// <summary>
        /// The number format with the given decimals; a negative count gives the channel's own.
        /// </summary>
        public string getFormat(int decimals)
        {
            if (decimals < 0)
            {
                return getFormat();
            }
            return "F" + decimals.ToString();
        }

        public virtual bool isType(Type t)
        {
            return this.GetType() == t;
        }

        /// <summary>
        /// Must run before every XML save: the variables are written from VarList.
        /// </summary>
        public void prepareToXmlSerialize()
        {
            varsDict = SerializeFunctions.Inst.DictionarytoList(vars);
        }

        /// <summary>
        /// Rebuilds the variables from VarList after loading; Trans must be set first.
        /// </summary>
        public void finishXmlDeserialize()
        {
            vars = new Dictionary<string, TVar>();
            foreach (DictionaryEntry de in varsDict)
            {
                ((TVar)de.Value).Device = measureDevice;
                vars.Add((string)de.Key, (TVar)de.Value);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The name of a channel number: the transmitter's alternative name first, else the
        /// common one (1 = P1, 3 = T, 15 = Switch 1, ...), else "CH" and the number.
        /// </summary>
        public static string channelNrToStr(int nr, Transmitter trans)
        {
            if (trans != null && trans.AlternativeChannelNames != null && trans.AlternativeChannelNames.ContainsKey(nr))
            {
                return trans.AlternativeChannelNames[nr];
            }
            string name;
            if (names.TryGetValue(nr, out name))
            {
                return name;
            }
            return "CH" + nr.ToString();
        }

        /// <summary>
        /// The number of a common channel name, case ignored ("Ch0" gives 0); -1 for a name that
        /// names no number.
        /// </summary>
        public static int ChannelNameToNr(string name)
        {
            foreach (KeyValuePair<int, string> kp in names)
            {
                if (string.Equals(kp.Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return kp.Key;
                }
            }
            int nr;
            if (name != null && name.StartsWith("CH", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(2), out nr))
            {
                return nr;
            }
            return -1;
        }

        /// <summary>
        /// The common channel names by number.
        /// </summary>
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            { 0, "CH0" }, { 1, "P1" }, { 2, "P2" }, { 3, "T" }, { 4, "TOB1" }, { 5, "TOB2" },
            { 8, "P1Min" }, { 9, "P1Max" }, { 10, "ConTc" }, { 11, "ConRaw" },
            { 13, "Analog 1" }, { 14, "Analog 2" }, { 15, "Switch 1" }, { 16, "Switch 2" }
        };
    }
}
