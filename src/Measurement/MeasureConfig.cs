/*
 * Describes one measurement: its channels, the recorded samples per channel, the interval, and the
 * flags that control recording and export. startMeasure and stopMeasure register the config with,
 * or unregister it from, the collector, visualizer and persistence singletons, and do this on a
 * pool thread. Each MeasureThread reads the channels on one line, appends the samples through
 * addMeasure, and pads every series with NaN when it ends. For XML, prepareXmlSerialisation turns
 * the channel list into device objects plus "deviceID:channelName" keys, and
 * finishXmlDeserialisation matches those keys back to the channels of the loaded devices.
 * addMeasureConfig merges another config into this one and separates the two runs with NaN
 * samples.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Garviza.Communication;
using Garviza.Device;
using Garviza.Util;
using RTools.Util;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
namespace Garviza.Measurement {
    // XmlSerializer must be told every concrete device, channel and format type in advance,
    // because devices are serialized through an object array.
    [XmlInclude(typeof(TS30))]
    [XmlInclude(typeof(TS30_X2))]
    [XmlInclude(typeof(TS30_X2P_523))]
    [XmlInclude(typeof(TS30_X2P_524))]
    [XmlInclude(typeof(TLeo1x))]
    [XmlInclude(typeof(TLeo12))]
    [XmlInclude(typeof(TLeo3))]
    [XmlInclude(typeof(TLeoRecord))]
    [XmlInclude(typeof(TLex1))]
    [XmlInclude(typeof(TDCX))]
    [XmlInclude(typeof(TdV2))]
    [XmlInclude(typeof(TdV2PS))]
    [XmlInclude(typeof(TdV2_Brinetia))]
    [XmlInclude(typeof(TCastello))]
    [XmlInclude(typeof(TK114))]
    [XmlInclude(typeof(TK114BT))]
    [XmlInclude(typeof(TLeo5))]
    [XmlInclude(typeof(TDCX_CTD))]
    [XmlInclude(typeof(Transmitter))]
    //Channels
    [XmlInclude(typeof(Channel))]
    [XmlInclude(typeof(PChannel))]
    [XmlInclude(typeof(TChannel))]
    [XmlInclude(typeof(SChannel))]
    [XmlInclude(typeof(CChannel))]
    [XmlInclude(typeof(AChannel))]
    [XmlInclude(typeof(ConductivityChannel))]
    [XmlInclude(typeof(VoltageChannel))]
    [XmlInclude(typeof(CurrentChannel))]
    //Performation
    [XmlInclude(typeof(F30Double))]
    [XmlInclude(typeof(FZero))]
    [XmlInclude(typeof(F100Boolean))]
    [XmlInclude(typeof(F100Nibble))]
    [XmlInclude(typeof(F100MaskedByte))]
    [XmlInclude(typeof(F32Boolean))]
    [XmlInclude(typeof(F32Nibble))]
    [XmlInclude(typeof(F32MaskedByte))]
    [XmlInclude(typeof(F32Byte))]
    [XmlInclude(typeof(FByte))]
    [XmlInclude(typeof(FuInt16))]
    [XmlInclude(typeof(F100String))]
    [XmlInclude(typeof(F_MODBUS_Double))]
    [XmlInclude(typeof(F_MODBUS_String))]
    [XmlInclude(typeof(F_MODBUS_U16))]
    [XmlInclude(typeof(F_MODBUS_U8))] 
    public class MeasureConfig {

        private List<IConnection> connections;
        private List<DictionaryEntry> connectionsDict;
        // Keyed by channel. An entry stays here even after removeChannel takes the channel out of
        // connections.
        private Dictionary<IConnection, List<MeasureData>> data;
        private TimeSpan measureInterval;
        private string name;
        private string description;
        private bool lockingMeasure;
        private bool running;
        private List<IDevice> measureDevices;
        private Settings settings;
        private bool holdOnlyCurrentValues;
        private int runUnitlmeasureCount;
        // DateTime.MinValue means "not started"; startMeasure replaces it with the current time.
        private DateTime startMeasureTime;
        private bool useRelativeTime;

        private DataCollector dc;
        private DataPersistent dp;
        private DataVisualizer dv;


        [XmlIgnore]
        public List<IDevice> MeasureDevices {
            get { return measureDevices; }
            set { measureDevices = value; }
        }
        // Serialized form of MeasureDevices. The setter casts each element to IDevice, so an
        // element of any other type throws InvalidCastException.
        public object[] MeasureDevicesSer {
            get {
                return measureDevices.ToArray();
            }
            set {
                measureDevices = new List<IDevice>();
                foreach(object c in value){
                    measureDevices.Add((IDevice) c);
                }
            }
        }

        
        
        // Each entry maps "deviceID:channelName" to the channel's index as text; it is filled by
        // prepareXmlSerialisation.
        public List<DictionaryEntry> ConnectionsDict {
            get { return connectionsDict; }
            set { connectionsDict = value; }
        }

        [XmlIgnore]
        public List<IConnection> Connections {
            get { return connections; }
        }

        [XmlIgnore]
        public TimeSpan MeasureInterval {
            get { return measureInterval; }
            set {
                measureInterval = value;
                // A zero interval is raised to 2 ms; a negative value is kept unchanged.
                if (measureInterval.Ticks == 0) {
                    measureInterval = new TimeSpan(0, 0, 0, 0, 2);
                }
            }
        }

        public int RunUnitlmeasureCount {
            get { return runUnitlmeasureCount; }
            set { runUnitlmeasureCount = value; }
        }

        // Stores the interval as ticks for XML. This setter writes the field directly, so the
        // zero-interval rule does not apply to it.
        public long MeasureIntervallSerialize {
            get { return measureInterval.Ticks; }
            set { measureInterval = new TimeSpan(value); }
        }

        [XmlIgnore]
        public Dictionary<IConnection, List<MeasureData>> Data {
            get { return data; }
            set { data = value; }
        }

        
        public string Name {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute]
        public string Description {
            get { return description; }
            set { description = value; }
        }

        public Settings Settings {
            get { return settings; }
            set { settings = value; }
        }

        
        public DateTime StartMeasureTime {
            get { return startMeasureTime; }
            set { startMeasureTime = value; }
        }

        public bool UseRelativeTime {
            get { return useRelativeTime; }
            set { useRelativeTime = value; }
        }

        
        public bool LockingMeasure {
            get { return lockingMeasure; }
            set { lockingMeasure = value; }
        }

        
        public bool HoldOnlyCurrentValues {
            get { return holdOnlyCurrentValues; }
            set { holdOnlyCurrentValues = value; }
        }

        [XmlIgnore]
        public bool Running {
            get { return running; }
        }

        public MeasureConfig() {
            connections = new List<IConnection>();
            measureDevices = new List<IDevice>();
            connectionsDict = new List<DictionaryEntry>();
            settings = new Settings();
            measureInterval = TimeSpan.FromSeconds(1f);
            dc = DataCollector.Instance;
            dv = DataVisualizer.Instance;

            dp = DataPersistent.Instance;
            data = new Dictionary<IConnection, List<MeasureData>>();
            // New configs lock by default, which counts toward DataCollector.LockingMeasures.
            lockingMeasure = true;
            holdOnlyCurrentValues = false;
            runUnitlmeasureCount = 0;
            startMeasureTime = DateTime.MinValue;
            useRelativeTime = false;

        }

        // Marks the config as not started, so the next startMeasure records a fresh start time.
        public void reset_timer() {
            startMeasureTime = DateTime.MinValue;
        }


        public void addChannel(IConnection c) {
            bool open = true;
            // AChannel and SChannel are never added. A CChannel is skipped when its "calculation"
            // variable is 0.
            if (c is AChannel || c is SChannel) {
                open = false;
            }
            if (c is CChannel && ((CChannel)c).Vars["calculation"].ToByte() == 0) {
                open = false;
            }
            if (open) {
                connections.Add(c);
                // An existing data list is kept, so a channel added again continues its earlier
                // history.
                if (!data.ContainsKey(c)) {
                    data.Add(c, new List<MeasureData>());
                }
            }
        }

        public void removeChannel(Channel c) {
            connections.Remove(c);
        }
        
        public void startMeasure() {
            // Registration runs on a pool thread, so the call returns before the config is
            // registered.
            ThreadPool.QueueUserWorkItem(new WaitCallback((object o) => {
                // The lock on this serializes start and stop; the running flag turns a second
                // start into a no-op.
                lock (this) {
                    if (!running) {
                        // A start time from an earlier run is kept unless reset_timer has been
                        // called.
                        if (startMeasureTime == DateTime.MinValue) {
                            startMeasureTime = DateTime.Now;
                        }
                        running = true;
                        dc.registerMeasureConfig(this);
                        dv.registerMeasureConfig(this);
                        dp.registerMeasureConfig(this);
                    }
                }
            }));
        }

        public void stopMeasure(){
            // Same pattern as startMeasure, and it is a no-op when the config is not running.
            // MeasureThread calls this when it reaches RunUnitlmeasureCount.
            ThreadPool.QueueUserWorkItem(new WaitCallback((object o) => {
                lock (this) {
                    if (running) {
                        running = false;
                        dc.unregisterMeasureConfig(this);
                        dv.unregisterMeasureConfig(this);
                        dp.unregisterMeasureConfig(this);
                    }
                }
            }));
        }


        // The channel must already have a data entry, or the lookup throws KeyNotFoundException.
        public void addMeasure(IConnection c, MeasureData md) {
            if (holdOnlyCurrentValues) {
                // In hold-only-current mode the first element is overwritten, so a list that
                // starts empty keeps exactly one sample.
                if (data[c].Count > 0) {
                    data[c][0] = md;
                }
                else {
                    data[c].Add(md);
                }
            }
            else {
                data[c].Add(md);
            }
        }

        // Sums over every data key, which includes channels removed from Connections.
        public int countMeasures() {
            int count = 0;
            foreach(Channel c in data.Keys){
                count += data[c].Count;
            }
            return count;
        }

        // Rebuilds both serialization lists from the current channels, and prepares each device
        // once.
        public void prepareXmlSerialisation() {
            measureDevices.Clear();
            connectionsDict.Clear();
            foreach (IConnection c in connections) {
                if (!measureDevices.Contains(c.MeasureDevice)) {
                    measureDevices.Add(c.MeasureDevice);
                    c.MeasureDevice.prepareXmlSerialisation();
                }
                // For example, channel "T" at index 2 on a device with ID "A1" gives the key
                // "A1:T" and the value "2".
                connectionsDict.Add(new DictionaryEntry(c.MeasureDevice.ID.ToString() + ":" + c.Name, connections.IndexOf(c).ToString()));
            }
        }

        // Must run after XmlSerializer has filled MeasureDevicesSer and ConnectionsDict. Channels
        // are rebuilt in ConnectionsDict order, and the stored index is not read.
        public void finishXmlDeserialisation(){
            Dictionary<string, IDevice> deviceDict = new Dictionary<string,IDevice>();
            foreach(IDevice device in measureDevices){
                device.finishXmlDeserialisation();
                device.Online = true;
                // Two devices with the same ID make this Add throw, and that exception is not
                // caught here.
                deviceDict.Add(device.ID, device);
            } 
            foreach (DictionaryEntry de in connectionsDict) {
                String[] keyParts = ((String)de.Key).Split(new char[] {':'});
                List<IConnection> channels = new List<IConnection>();
                string id = keyParts[0];
                try {
                    if (deviceDict.ContainsKey(id)) {
                        channels = deviceDict[id].Connections;
                    }
                    else {
                        // When no device ID matches exactly, the last device whose ID starts with
                        // the stored ID is used.
                        foreach (string device_id in deviceDict.Keys) {
                            if (device_id.StartsWith(id)) {
                                channels = deviceDict[device_id].Connections;
                            }
                        }
                    }
                    // Matches are added through addChannel, so its type and calculation filters
                    // apply again.
                    foreach (IConnection c in channels) {
                        if (c.Name == keyParts[1]) {
                            addChannel(c);
                        }
                    }
                }catch(Exception){
                    /// do not consider this connection
                }
            }
        }
        // Merges another config's channels, samples and settings into this one. The NaN bracketing
        // below changes mc's own data lists.
        public void addMeasureConfig(MeasureConfig mc) {
            foreach(var channel in mc.connections){
                if(!connections.Contains(channel)){
                    connections.Add(channel);
                    // A channel taken out with removeChannel keeps its data list.
                    if (!data.ContainsKey(channel)) {
                        data.Add(channel, new List<MeasureData>());
                    }
                }
                // LastValue
                if (mc.data[channel].Count>0){
                    // Puts a NaN 1 ms before the first sample and 1 ms after the last, unless NaN
                    // is already there, so the merged, time-sorted series shows a gap between
                    // runs.
                    if (!double.IsNaN(mc.data[channel][0].Value)) {
                        // add measure nan one ms before first measure
                        mc.data[channel].Insert(0, new MeasureData(mc.data[channel][0].Time.AddMilliseconds(-1), double.NaN));
                    }
                    if (!double.IsNaN(mc.data[channel][mc.data[channel].Count - 1].Value)) {
                        // add measure nan one ms after last measure
                        mc.data[channel].Add(new MeasureData(mc.data[channel][mc.data[channel].Count - 1].Time.AddMilliseconds(1), double.NaN));
                    }
                }
                data[channel].AddRange(mc.data[channel]);
                // Sorting by time interleaves the two runs. For example, a run from 10:00 to 10:05
                // merged with one from 09:00 to 09:30 ends up with the 09:00 samples first.
                data[channel].Sort(new MeasureDataComparer<MeasureData>());
            }
            // Settings from mc overwrite this config's settings that share a key.
            foreach(var setting in mc.settings.Data) {
                settings.Set(setting.Key, setting.Value);
            }
        }
    }
    /// <summary>
    /// Passed to MeasureDone handlers so they receive the config whose pass has just finished.
    /// </summary>
    class MeasureConfigEventArgs : EventArgs {
        private MeasureConfig mc;

        public MeasureConfig MC {
            get { return mc; }
            set { mc = value; }
        }

        public MeasureConfigEventArgs(MeasureConfig mc) {
            this.mc = mc;
        }
    }

    /// <summary>
    /// Runs the measuring loop for one line of a config, on its own thread.
    /// </summary>
    class MeasureThread {
        private MeasureConfig mc;
        private Boolean run;
        /// <summary>
        /// Set only while the loop sleeps between passes; stopMeasure reads it to decide whether to
        /// abort.
        /// </summary>
        private bool insleep;
        private Communication.ICommunication com;
        private Thread thread;
        private Util.LogEntries log;
        private long measureCount;

        
        

        public event EventHandler MeasureDone;

        public MeasureConfig MC {
            get { return mc; }
            set { mc = value; }
        }

        public System.Threading.ThreadState state {
            get { return thread.ThreadState; }
        }

        public Communication.ICommunication Com {
            get { return com; }
        }

        public MeasureThread(MeasureConfig mc,Communication.ICommunication com) {
            this.mc = mc;
            this.com = com;
            thread = new Thread(new ThreadStart(this.Measure));
            
            // Highest priority helps the passes keep to the interval.
            thread.Priority = ThreadPriority.Highest;
            log =Util.LogEntries.Instance;
            insleep = false;
            measureCount = 0;
        }

        public void startMeasure() {
            run = true;
            thread.Start();
        }

        public void stopMeasure() {
            run = false;
            // A sleeping thread is aborted to cut the wait short. Otherwise the loop sees run as
            // false and ends after the current pass.
            if (insleep) {
                thread.Abort();
            }
        }
        public void AbortMeasure() {
            thread.Abort();
        }

        public void Measure() {
            try {
                while (run) {
                    // The deadline is taken before the pass, so the time spent reading counts
                    // toward the interval.
                    DateTime next = HighResClock.Now.Add(mc.MeasureInterval);
                    // The same lock guards the finally block, so NaN padding cannot run in the
                    // middle of a pass.
                    lock (mc.Connections) {
                        foreach (IConnection c in mc.Connections) {
                            // Only connections on this thread's line are read; the run check lets
                            // a stop take effect partway through a pass.
                            if (mc.Connections[mc.Connections.IndexOf(c)].Connection == com && run) {
                                MeasureData measureData = null;
                                try {
                                    measureData = c.Measure();
                                    // A null result marks the device offline. An IOException
                                    // leaves the Online state unchanged.
                                    c.MeasureDevice.Online = (measureData != null);
                                }
                                catch (Communication.crcException) {
                                    measureData = null;
                                    c.MeasureDevice.Online = false;
                                } catch (TimeoutException) {
                                    measureData = null;
                                    c.MeasureDevice.Online = false;
                                }catch(IOException){

                                }
                                // Every failed reading is still stored, as a NaN at the current
                                // time, so each pass adds one sample per connection.
                                if (measureData == null){
                                    measureData = new MeasureData(HighResClock.Now, Double.NaN); 
                                }
                                mc.addMeasure(c, measureData);
                            }
                        }
                    }
                    measureCount++;
                    
                    if (MeasureDone != null) {
                        MeasureDone.Invoke(this, new MeasureConfigEventArgs(mc));
                    }
                    
                    // mc.stopMeasure only queues the stop, so the loop keeps running until run is
                    // cleared.
                    if (mc.RunUnitlmeasureCount > 0 && mc.RunUnitlmeasureCount <= measureCount) {
                        mc.stopMeasure();
                    }
                    if(run) {
                        insleep = true;
                        // With an interval of 1 s and a pass that took 300 ms, the thread sleeps
                        // 700 ms. A pass longer than the interval starts the next one at once.
                        TimeSpan ts = next - HighResClock.Now;
                        if (ts.Ticks > 0) {
                            Thread.Sleep(ts);
                        }
                        insleep = false;
                    }
                }

            }
            catch (ThreadAbortException) {
            }
            finally {
                // Runs after a normal end or an abort. It covers every channel, not only this
                // line's, so the first thread to finish adds the closing NaN and later threads
                // find NaN already last. It holds the lock of the passes, which other lines'
                // threads may still be running.
                lock (mc.Connections) {
                    foreach (IConnection c in mc.Connections) {
                        // Only non-empty series that do not already end in NaN get the closing
                        // NaN.
                        if (mc.Data[c].Count > 0 && !Double.IsNaN(mc.Data[c][mc.Data[c].Count - 1].Value)) {
                            mc.addMeasure(c, new MeasureData(HighResClock.Now, Double.NaN));
                        }
                    }
                }
            }


        }

    }
}
