/*
 * Models one measuring transmitter: its identity numbers, its channels and variables keyed by
 * name, its settings and its serial-port configuration, and it raises TransmitterChanged for
 * listeners when these change. Because the XML serializer can't handle dictionaries, each
 * dictionary has a DictionaryEntry list twin. prepareXmlSerialisation fills those lists before
 * writing, and finishXmlDeserialisation rebuilds the dictionaries afterwards, restores owner links
 * and looks up the protocol by comName. update and updateSettings merge data from a freshly read
 * Transmitter into this long-lived instance, with individualUpdate as the subclass hook. The range
 * and detail helpers scan the channel dictionary by channel type and format the results for
 * display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Garviza.Util;
using Garviza.Measurement;
using Garviza.Communication;

namespace Garviza.Device
{
    public class Transmitter : GarvizaDevice, IDevice
    {
        #region "Attributes"

        internal Translator tr;

        /// <summary>
        /// Configuration of the com port.
        /// </summary>
        protected Dictionary<string, object> comConfig;

        /// <summary>
        /// This stores the serialisable form of the comConfig dictionary.
        /// Cause: XML Serializer can't serialize a Tuple<object,object>
        /// </summary>
        protected List<DictionaryEntry> comConfigDict;

        /// <summary>
        /// Port name kept for serialization and used by finishXmlDeserialisation to find the
        /// protocol again; ComName prefers the live protocol's name when one is attached.
        /// </summary>
        protected string comName;
        protected long sn;
        /// <summary>
        /// deviceClass and deviceGroup form DeviceID, and deviceYear and deviceWeek form
        /// FirmwareVersion; all four are also part of ID and drive the software version checks.
        /// </summary>
        protected int deviceClass;
        protected int deviceGroup;
        protected int deviceYear;
        protected int deviceWeek;

        /// <summary>       
        /// Internal Transmitter Type as verbouse name.
        /// </summary>
        protected string type;

        /// <summary>
        /// This Attribute is the base value of Temperature-Interval.
        /// </summary>
        protected double tempIntervalTic;


        /// <summary>
        /// Every Unit used by this transmitter.
        /// </summary>
        protected List<string> startupUnits;

        /// <summary>
        /// All Channels ordered by their Name.
        /// </summary>
        protected Dictionary<string, Channel> channels;

        /// <summary>
        /// This stores the serialisable form of the channels dictionary.
        /// Cause: XML Serializer can't serialize a Tuple<object,object>
        /// </summary>
        protected List<DictionaryEntry> channelsDict;

        /// <summary>
        /// All Variables ordered by their Name.
        /// </summary>
        protected Dictionary<string, TVar> vars;

        /// <summary>
        /// This stores the serialisable form of the vars dictionary.
        /// Cause: XML Serializer can't serialize a Tuple<object,object>
        /// </summary>
        protected List<DictionaryEntry> varsDict;

        /// <summary>
        /// Groupnames of the Variables. Variables appears ordered
        /// as their groupnames at the Device Info Form.
        /// </summary>
        protected List<string> varGroups;

        /// <summary>
        /// Backing field for Online; write through the property so TransmitterChanged fires on real
        /// changes.
        /// </summary>
        protected bool online;

        protected LogEntries log;

        protected Settings settings;

        /// <summary>
        /// Keyed by int, unlike channels, which are keyed by name.
        /// </summary>
        protected Dictionary<int, string> alternativeChannelNames;

        protected Dictionary<int, string> calculations;

        #endregion
        protected UnitCalculator uc;

        #region "Properties"

        [XmlIgnore]
        public IProtocoll Protocoll
        {
            set
            {
                // Only an instance of exactly GarvizaProtocoll is kept; subclasses and other
                // IProtocoll types are ignored silently, and value must not be null.
                if (value.GetType() == typeof(GarvizaProtocoll))
                    garvizaCom = (GarvizaProtocoll)value;
            }
            get
            {
                return garvizaCom;
            }
        }

        public string ComName
        {
            set { comName = value; }

            // Returns the live port name while a protocol with an interface is attached; otherwise
            // it falls back to the stored comName, for example right after deserialization or when
            // offline.
            get { 
                if(garvizaCom != null && garvizaCom.Com.Interface != null)
                    return garvizaCom.Com.Name;
                else
                    return comName;
            }
        }

        public long SN
        {
            set { sn = value; }
            get { return sn; }
        }

        [XmlIgnore]
        public string ID
        {
            get 
            { 
                // Plain concatenation with no separators. For example, sn 1234, class 2, group 3,
                // year 15 and week 7 give "123423157" plus generateHash(), which is empty in this
                // class.
                return sn.ToString() + deviceClass.ToString() + deviceGroup.ToString() +
                    deviceYear.ToString() + deviceWeek.ToString() + generateHash();
            }
            set 
            {
                // Only sn is recovered from a numeric string; the class, group, date and hash
                // parts of ID are not parsed back. A non-numeric value leaves sn unchanged.
                long nID;
                if (Int64.TryParse(value, out nID))
                    sn = nID;
            }
        }

        public bool Online
        {
            get
            {

                return online;
            }

            set
            {
                // The change check keeps repeated assignments of the same state from raising
                // TransmitterChanged.
                if (online != value)
                {
                    online = value;
                    if (TransmitterChanged != null)
                        TransmitterChanged(this);
                }
            }
        }

        public int DeviceClass
        {
            get 
            {  
                return deviceClass; 
            }
            set 
            {  deviceClass = value; }
        }

        public int DeviceGroup
        {
            get 
            {  return deviceGroup; }
            set 
            { deviceGroup = value; }
        }

        public int DeviceYear
        {
            get 
            {  return deviceYear; }
            set 
            {  deviceYear = value; }
        }

        public int DeviceWeek
        {
            get 
            {  return deviceWeek; }
            set 
            {  deviceWeek = value; }
        }

        public double TempIntervalTic
        {
            get
            {
                return tempIntervalTic;
            }
            set
            {
                tempIntervalTic = value;
            }
        }

        /// <summary>
        /// This attribute is used by the application. Be carefull.
        /// </summary>
        public string Type
        {
            get
            {  return type; }
            set
            { type = value; }
        }

        [XmlIgnore]
        public string Name
        {
            // For example, sn 1234 with type "TS30" gives "1234 (TS30)"; ToString and the device
            // lists rely on this text.
            get
            { return sn.ToString() + " (" + type + ")"; }
        }

        [XmlIgnore]
        public List<IConnection> Connections
        {
            get
            {
                // Builds a new list on every call, so adding to it does not change the channel
                // collection.
                List<IConnection> result = new List<IConnection>();
                foreach (Channel c in channels.Values)
                    result.Add(c);

                return result;
            }
        }

        [XmlIgnore]
        public Dictionary<string,Channel> Channels
        {
            get
            {
                return channels;
            }
        }

        /// <summary>
        /// This is for XML Serialisation of the Channel Collection
        /// </summary>
        public List<DictionaryEntry> ChannelList
        {
            set
            {
                channelsDict = value;
            }
            get
            {
                return channelsDict;
            }
        }

        [XmlIgnore]
        public Dictionary<string,TVar> Vars
        {
            get
            {
                return vars;
            }
        }

        /// <summary>
        /// This Property is needed for XmlSerialisation of the vars Attribute.
        /// </summary>
        public List<DictionaryEntry> varList
        {
            set
            {
                varsDict = value;
            }
            get
            {
                return varsDict;
            }
        }

        public Settings Settings
        {
            set
            {
                settings = value;
            }

            get
            {
                return settings;
            }
        }

        public List<string> VarGroups
        {
            set
            {
                varGroups = value;
            }

            get
            {
                return varGroups;
            }
        }

        public List<DictionaryEntry> ComConfigDict
        {
            set
            {
                comConfigDict = value;
            }

            get
            {
                return comConfigDict;
            }
        }

        [XmlIgnore]
        public string FirmwareVersion { get { return deviceYear.ToString() + "." + deviceWeek.ToString();  } }

        [XmlIgnore]
        public string DeviceID { get { return deviceClass.ToString() + "." + deviceGroup.ToString(); } }

        [XmlIgnore]
        public Dictionary<int,string> Calculations
        {
            get
            {
                return calculations;
            }
        }

        [XmlIgnore]
        public Dictionary<int, string> AlternativeChannelNames
        {
            get
            {
                return alternativeChannelNames;
            }
        }

        public virtual List<string> StartupUnits 
        { 
            set { startupUnits = value; }
            get 
            {
                //Manually synch the current unit (a list read back from a saved file may be empty)
                if (vars.ContainsKey("unitName1") && startupUnits != null && startupUnits.Count > 5)                    
                    startupUnits[5] = vars["unitName1"].ToString();
                return startupUnits; 
            }
        }

        #endregion

        #region "Additional Events"

        public event TransmitterDelegate TransmitterChanged;
        #endregion

        #region "Methods"
        #region "Constructors"
        /// <summary>
        /// Every collection is created here, so the Transmitter() chain used by the XML serializer
        /// also starts with empty dictionaries for finishXmlDeserialisation to fill. calculations
        /// is not set in this constructor.
        /// </summary>
        public Transmitter(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig):base()
        {
            channels = new Dictionary<string, Channel>();
            channelsDict = new List<DictionaryEntry>();
            vars = new Dictionary<string, TVar>();
            varsDict = new List<DictionaryEntry>();
            alternativeChannelNames = new Dictionary<int, string>();
            varGroups = new List<string>();
            this.comConfig = new Dictionary<string,object>();
            comConfigDict = new List<DictionaryEntry>();
            uc = UnitCalculator.Instance;

            tr = Translator.Instance;

            online = false;
            deviceYear = dYear;
            deviceWeek = dWeek;
            deviceGroup = dGroup;
            deviceClass = dClass;

            log = LogEntries.Instance;

            // finishXmlDeserialisation and getTypeDetail compare against this same translated text
            // to detect an unknown type.
            type = tr.translate("unknown", "Unbekannt");

            tempIntervalTic = 1.0;

            // Each entry is copied through setComConfig, so the caller's dictionary is not kept.
            // Because setComConfig is virtual, a subclass override already runs here, before the
            // subclass constructor body.
            foreach (KeyValuePair<string, object> kp in comConfig)
            {
                setComConfig(kp.Key, kp.Value);
            }

            settings = new Settings();


        }

        /// <summary>
        /// Parameterless form, needed by XmlSerializer: all numbers start at zero and the port
        /// configuration starts empty.
        /// </summary>
        public Transmitter():this(0,0,0,0,new Dictionary<string,object>())
        {
        }
        #endregion

        /// <summary>
        /// This method updates all attributes from the current transmitter
        /// besides the comport name.
        /// </summary>
        public void update(Transmitter t)
        {
            // Copies address, protocol, version numbers, interval, online state, variables, groups
            // and calculations. sn, type, comName and comConfig are not copied.
            address = t.Address;
            garvizaCom = t.GarvizaCom;
            deviceClass = t.DeviceClass;
            deviceGroup = t.DeviceGroup;
            deviceWeek = t.DeviceWeek;
            deviceYear = t.DeviceYear;
            tempIntervalTic = t.TempIntervalTic;
            // Assigned through the property, so a change in online state raises TransmitterChanged
            // here as well as at the end.
            Online = t.Online;
            // vars, varGroups and calculations are reference assignments: after this, both
            // transmitters share the same dictionary and list objects.
            vars = t.Vars;
            varGroups = t.VarGroups;
            calculations = t.Calculations;

            // Runs after the shared fields are copied and before the settings and channels are
            // merged, so a subclass hook sees the new variables but the old channel settings.
            individualUpdate(t);

            // Settings are merged key by key rather than replaced, so keys present only in this
            // instance survive.
            foreach(KeyValuePair<string,object> kp in t.Settings.Data)
                Settings.Set(kp.Key, kp.Value);

            //refresh channel collection
            foreach (Channel c in t.channels.Values)
            {
                // Existing channel objects are kept, so references held elsewhere stay valid.
                // Their settings are merged, and their Vars, Unit and Number are replaced from the
                // new channel.
                if (channels.ContainsKey(c.Name))
                {                    
                    foreach (KeyValuePair<string, object> setting in c.Settings.Data)
                        channels[c.Name].Settings.Set(setting.Key, setting.Value);

                    
                    channels[c.Name].Vars = c.Vars;
                    channels[c.Name].Unit = c.Unit;
                    channels[c.Name].Number = c.Number;
                }
                else
                {
                    channels.Add(c.Name, c);
                    // A channel that is new here is adopted as is and re-parented to this
                    // instance.
                    c.Trans = this;
                }
            }

            if (TransmitterChanged != null)
                TransmitterChanged(this);
        }

        /// <summary>
        /// Lighter form of update: merges only the transmitter settings and the settings of
        /// channels that already exist here. New channels, variables and identity fields are
        /// ignored.
        /// </summary>
        public void updateSettings(Transmitter t)
        {
            foreach (KeyValuePair<string, object> kp in t.Settings.Data)
                Settings.Set(kp.Key, kp.Value);

            //refresh channel collection
            foreach (Channel c in t.channels.Values)
            {
                if (channels.ContainsKey(c.Name))
                {                    
                    foreach (KeyValuePair<string, object> setting in c.Settings.Data)
                        channels[c.Name].Settings.Set(setting.Key, setting.Value);
                }
            }
        }

        /// <summary>
        /// Here is the location where you should implement device specific updates.
        /// The parent class updates only all general settings.
        /// </summary>
        /// <param name="t"></param>
        public virtual void individualUpdate(Transmitter t)
        {
        }

        /// <summary>
        /// Extra suffix for ID; returns an empty string in this class, so ID ends with the week
        /// number.
        /// </summary>
        protected virtual string generateHash()
        {
            return "";
        }

        /// <summary>
        /// Pushes the stored port configuration to the attached protocol's port. garvizaCom must
        /// already be set, for example by the Protocoll setter, update or finishXmlDeserialisation.
        /// </summary>
        public void configCom()
        {
            garvizaCom.Com.setConfig(comConfig);
        }

        /// <summary>
        /// Choose a new address for this transmitter.
        /// </summary>
        /// <param name="newAddress">new address for the transmitter</param>
        public void setNewAddress(byte newAddress)
        {
            // The command is sent with the old address first, because the device still answers
            // only to it. The local address is changed only after the call returns without
            // throwing.
            garvizaCom.F66(address, newAddress);

            address = newAddress;

            //notify all GUI Controls that there is a address change
            if (TransmitterChanged != null)
                TransmitterChanged(this);
        }

        public Channel getChannelByNr(int nr)
        {
            // Linear search that returns the first channel with that number in dictionary order,
            // or null when none has it.
            foreach (Channel c in channels.Values)
            {
                if (c.Number == nr)
                    return c;
            }

            return null;
        }

        public virtual void readConfiguration(GarvizaProtocoll bus)
        {
            
        }

        public virtual void readSettings(GarvizaProtocoll bus)
        {
            
        }

        public override string ToString()
        {
            return Name;
        }

        public string getDetail()
        {
            // Three lines separated by carriage returns: address, serial number, then either the
            // pressure range or the text for an unreachable device.
            if (online)
                return address + "\r" + sn + "\r" + getPressureRange();
            else
                return address + "\r" + sn + "\r" + "nicht erreichbar";
        }


        public string getTypeDetail()
        {
            // Types still set to the translated "unknown" text get the device ID and firmware
            // version appended, for example "Unbekannt ID:2.3 SW:15.7", which helps identify the
            // hardware.
            if (type == tr.translate("unknown","Unbekannt") )
                return type + " ID:" + DeviceID + " SW:" + FirmwareVersion;
            else
                return type;
        }

        public List<KeyValuePair<string,TVar>> getVarCollection(string var)
        {
            List<KeyValuePair<string, TVar>> result = new List<KeyValuePair<string, TVar>>();

            foreach (KeyValuePair<string, TVar> kp in vars)
            {
                // Case-sensitive substring match on the key: "unit" matches "unitName1" and
                // "startupUnit". An empty string matches every variable.
                if (kp.Key.Contains(var))
                    result.Add(kp);
            }

            return result;
        }

        public string getPressureRange()
        {
            // The min and max sentinels stay unchanged only when no pressure channel has both
            // range variables; the check after the loop relies on this.
            double min = Double.MaxValue;
            double max = Double.MinValue;
            Channel channel = null;
           

            // P1, or failing that P2, is used only to pick the number format; the range itself
            // covers all pressure channels.
            if (channels.ContainsKey("P1"))
                channel = channels["P1"];
            else if (channels.ContainsKey("P2"))
                channel = channels["P2"];

            foreach(Channel c in channels.Values)
            {
                // Only channels with both limits count. For example, ranges 0..10 and -1..5 give
                // min -1 and max 10, in bar before conversion.
                if (c is PChannel && c.Vars.ContainsKey("maxValue") && c.Vars.ContainsKey("minValue"))
                {
                    if (max < c.Vars["maxValue"].ToDouble())
                        max = c.Vars["maxValue"].ToDouble();
                    if (min > c.Vars["minValue"].ToDouble())
                        min = c.Vars["minValue"].ToDouble();
                }
            }

            if (min != Double.MaxValue && max != Double.MinValue)
            {         
                // Both limits are converted from bar into the currently selected unit, and its
                // name is appended. Without P1 or P2, three decimals are used.
                if(channel!=null)
                    return uc.barToValue(min).ToString(channel.getFormat(-1)) + " - " + uc.barToValue(max).ToString(channel.getFormat(-1)) + " " + uc.SelectedUnit.Name;	
                else
                    return uc.barToValue(min).ToString("f3") + " - " + uc.barToValue(max).ToString("f3") + " " + uc.SelectedUnit.Name;
            }
            else
                return "unbekannt";        
        }

        /// <summary>
        /// Returns raw values, as min in slot 0 and max in slot 1, with no unit conversion. When no
        /// pressure channel has both limits, the slots keep Double.MaxValue and Double.MinValue, so
        /// callers must check for these sentinels.
        /// </summary>
        public double[] getPressureRangeValues()
        {
            double[] minMax = new double[2];
            minMax[0] = Double.MaxValue;
            minMax[1] = Double.MinValue;

            foreach (Channel c in channels.Values)
            {
                if (c is PChannel && c.Vars.ContainsKey("maxValue") && c.Vars.ContainsKey("minValue"))
                {
                    if (minMax[1] < c.Vars["maxValue"].ToDouble())
                        minMax[1] = c.Vars["maxValue"].ToDouble();
                    if (minMax[0] > c.Vars["minValue"].ToDouble())
                        minMax[0] = c.Vars["minValue"].ToDouble();
                }
            }

            return minMax;
        }

        /// <summary>
        /// Same scan as getPressureRange, but over temperature channels. The text is always in °C
        /// with three decimals, and no unit conversion is applied.
        /// </summary>
        public string getTempRange()
        {
            double min = Double.MaxValue;
            double max = Double.MinValue;

            foreach(Channel c in channels.Values)
            {
                if (c is TChannel && c.Vars.ContainsKey("maxValue") && c.Vars.ContainsKey("minValue"))
                {
                    if (max < c.Vars["maxValue"].ToDouble())
                        max = c.Vars["maxValue"].ToDouble();
                    if (min > c.Vars["minValue"].ToDouble())
                        min = c.Vars["minValue"].ToDouble();
                }
            }

            if (min != Double.MaxValue && max != Double.MinValue)
            {
                return min.ToString("f3") + " - " + max.ToString("f3") + " °C";
            }
            else
                return "unbekannt";
        }

        /// <summary>
        /// Temperature twin of getPressureRangeValues, with the same slot order and the same
        /// sentinels when no temperature channel has both limits.
        /// </summary>
        public double[] getTempRangeValues()
        {
            double[] minMax = new double[2];
            minMax[0] = Double.MaxValue;
            minMax[1] = Double.MinValue;

            foreach (Channel c in channels.Values)
            {
                if (c is TChannel && c.Vars.ContainsKey("maxValue") && c.Vars.ContainsKey("minValue"))
                {
                    if (minMax[1] < c.Vars["maxValue"].ToDouble())
                        minMax[1] = c.Vars["maxValue"].ToDouble();
                    if (minMax[0] > c.Vars["minValue"].ToDouble())
                        minMax[0] = c.Vars["minValue"].ToDouble();
                }
            }

            return minMax;
        }

        public string getPortInfo()
        {
            if (online)
            {
                // Only read while online, since garvizaCom.Com must be available. Each config
                // entry is appended as key:value followed by " / ".
                string pi = "com:" + garvizaCom.Com.Name;
                foreach (KeyValuePair<string, object> kp in comConfig)
                {
                    pi += kp.Key + ":" + kp.Value.ToString() + " / ";
                }
                return pi;
            }
            else
                return tr.translate("offline","offline");
        }

        /// <summary>
        /// Must be called before writing XML: the serializer writes only the list twins, so without
        /// this step the channels, variables and port settings would be saved stale or empty.
        /// </summary>
        public void prepareXmlSerialisation()
        {
            //convert Dictionaries to Serializalbel Lists
            SerializeFunctions sf = SerializeFunctions.Inst;
            channelsDict = sf.DictionarytoList(channels);
            varsDict = sf.DictionarytoList(vars);
            comConfigDict = sf.DictionarytoList(comConfig);

            // Each channel gets the same chance to flatten its own dictionaries.
            foreach (Channel c in channels.Values)
                c.prepareToXmlSerialize();
        }

        public virtual void finishXmlDeserialisation()
        {
            // The protocol is looked up first by the deserialized port name, since it is not
            // serialized itself (see the XmlIgnore on Protocoll).
            garvizaCom = CommunicationManager.Instance.getKPProtocol(comName);

            // convert Serializable lists to dictionaries

            //Channel list
            foreach (DictionaryEntry de in channelsDict)
                channels.Add((string)de.Key, (Channel)de.Value);

            foreach (Channel c in channels.Values)
            {
                // Trans is set before each channel's own finishing step runs.
                c.Trans = this;

                c.finishXmlDeserialize();
            }


            foreach (DictionaryEntry de in varsDict)
            {
                ((TVar)de.Value).Device = this;
                // Each variable gets its owner link back before it is stored, since that link is
                // not restored by the serializer.
                vars.Add((string)de.Key, (TVar)de.Value);
            }

            foreach (DictionaryEntry de in comConfigDict)
            {
                // Goes through the virtual setter, as in the constructor, so subclass handling of
                // port settings also applies on load.
                setComConfig((string)de.Key, de.Value);
            }


        }

        /// <summary>
        /// Compares the firmware date as year, then week. For example, year 15 and week 20 against
        /// (15, 20) gives true, and against (15, 21) gives false. softwareSmaler is the exact
        /// opposite of this check.
        /// </summary>
        protected bool softwareGreaterEqual(int year, int week)
        {
            if (deviceYear > year)
                return true;
            else if (deviceYear == year && deviceWeek >= week)
                return true;

            return false;
        }

        public bool softwareSmaler(int year, int week)
        {
            if (deviceYear < year)
                return true;
            else if (deviceYear == year && deviceWeek < week)
                return true;

            return false;
        }

        public virtual bool hasChannel(Type channelType)
        {
            // Exact type match: a channel of a derived type does not count. The method returns on
            // the first matching channel, so later channels of the same type are never checked.
            foreach (Channel c in channels.Values)
            {
                if(c.GetType() == channelType)
                {
                    //the TS30 Switch Channel can be disabled via software
                    //so we testing if this feature is enabled.
                    if (this is TS30 && c is SChannel && c.Vars.ContainsKey("switchOutputEnabled"))
                    {
                        // For a TS30 switch channel the answer follows the switchOutputEnabled
                        // variable, so a channel that is disabled in software counts as absent.
                        if (c.Vars["switchOutputEnabled"].ToBoolean())
                            return true;
                        else
                            return false;   
                    }
                    else if (c is AChannel && c.Vars.ContainsKey("unit"))
                    {
                        // An analog channel whose unit variable is 0 counts as absent; any other
                        // value counts as present.
                        if (c.Vars["unit"].ToByte() == 0)
                            return false;
                        else
                            return true;
                    }
                    else
                        return true;
                }
            }
            
            return false;
        }

        public virtual bool isPUnit(Channel c)
        {
            if (c is PChannel)
                return true;
            else
                return false;
        }

        public virtual bool isType(Type t)
        {
            // Exact runtime type comparison: a subclass of t returns false.
            if (this.GetType() == t)
                return true;
            else
                return false;
        }

        public virtual bool isConductivityChannel(Channel c)
        {
            if (c is ConductivityChannel)
                return true;
            else
                return false;
        }

        public virtual bool isVoltageChannel(Channel c)
        {
            if (c is VoltageChannel)
                return true;
            else
                return false;
        }

        public virtual bool isCurrentChannel(Channel c)
        {
            if (c is CurrentChannel)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Adds or overwrites, so setting a key twice keeps only the latest value.
        /// </summary>
        public virtual void setComConfig(string key, object value)
        {
            if (comConfig.ContainsKey(key))
                comConfig[key] = value;
            else
                comConfig.Add(key, value);
        }

        public object getComConfig(string key)
        {
            // Returns null for a missing key, which is the same result as a key stored with a null
            // value.
            if (comConfig.ContainsKey(key))
                return comConfig[key];
            else
                return null;
        }

        public bool equalComconfig(Dictionary<string,object> config)
        {
            // Only keys in the given config are checked, so extra keys stored here are ignored,
            // and an empty config always counts as equal.
            foreach (KeyValuePair<string, object> kp in config)
            {
                if (comConfig.ContainsKey(kp.Key))
                {
                    // object.Equals compares boxed values by value and type: an int 9600 and a
                    // long 9600 are not equal.
                    if (!object.Equals(comConfig[kp.Key], kp.Value))
                        return false;
                }
                else
                    return false;
            }

            return true;
        }
        #endregion
    }
}
