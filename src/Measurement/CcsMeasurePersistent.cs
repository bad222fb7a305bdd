/*
 * Writes a measurement to a binary file and reads it back. The file holds the XML-serialised
 * MeasureConfig as a text header, then four 0xFF bytes as a separator, then fixed 18-byte records:
 * an Int16 connection index, an Int64 DateTime binary and a double value. StartAutoSave opens the
 * file and queues a thread that writes the header and then appends new readings each interval.
 * lastSave tracks how many readings per connection are already in the file, and lock(this) keeps
 * those writes apart from updateConfig's file switch. OpenMeasureConfig parses a file by its
 * extension and falls back to recoverMeasureData, which rebuilds channels from the raw XML when
 * the header cannot be read.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Garviza.Util;
using System.Globalization;
using System.Xml.Serialization;
using Garviza.Device;

namespace Garviza.Measurement
{
    public class CcsMeasurePersistent : IMeasurePersistent
    {
        private MeasureConfig mc;
        private bool run;

        /// <summary>
        /// Per connection, the number of readings from mc.Data already written to the current file.
        /// It is used as the start index of the next write and is reset to 0 whenever a file is
        /// closed or switched.
        /// </summary>
        private Dictionary<IConnection, int> lastSave;

        private FileStream fs;
        private StreamWriter sw;
        private BinaryWriter bw;

        private string fileName;

        /// <summary>
        /// For a saved file: its measurement is opened and is saved back to the same file.
        /// </summary>
        public CcsMeasurePersistent(string fileName) : this(OpenMeasureConfig(fileName))
        {
            // Set again after the chained constructor because the recovery path of
            // OpenMeasureConfig does not store SavePath, so this is what points later saves at the
            // opened file.
            this.fileName = fileName;
        }

        public CcsMeasurePersistent(MeasureConfig mc)
        {
            this.mc = mc;
            lastSave = new Dictionary<IConnection, int>();

            foreach (IConnection conn in mc.Connections)
            {
                // Starting every counter at 0 means the first save writes all readings the config
                // already holds.
                lastSave.Add(conn, 0);
            }
            fileName = mc.Settings.GetStr("SavePath", "");
        }

        private void openFile()
        {
            int attempts = 0;
            bool succ = false;

            // Tries up to 10 times, 50 ms apart (about 0.5 s in all). FileMode.Create truncates an
            // existing file. If every attempt fails, the writers keep their earlier values (null
            // after closeFile), so the first write throws.
            while (!succ && attempts < 10)
            {
                try
                {
                    fs = new FileStream(fileName, FileMode.Create);
                    sw = new StreamWriter(fs);
                    bw = new BinaryWriter(fs);
                    succ = true;
                }
                catch (Exception)
                {
                    attempts++;
                    Thread.Sleep(50);
                }
            }
        }

        private void closeFile()
        {
            if (fs != null)
            {
                // The counters return to 0 because a later openFile truncates the file, so it must
                // receive every reading again.
                lastSave.Clear();
                foreach (IConnection conn in mc.Connections)
                {
                    lastSave.Add(conn, 0);
                }
                fs.Flush();
                sw.Close();
                bw.Close();
                fs.Close();
                sw = null;
                bw = null;
                fs = null;
            }
        }

        /// <summary>
        /// Startet einen Thread zum automatischen Speichern der im MeasureConfig gesetzten Objekte.
        /// </summary>
        public void StartAutoSave()
        {
            if (mc.Settings.GetBool("EnableSaving", false))
            {
                // The file is opened on the caller's thread before the work item is queued, so the
                // thread only writes into it.
                openFile();
                run = true;
                ThreadPool.QueueUserWorkItem(delegate { saveDataThread(); });
            }
        }

        /// <summary>
        /// Beendet den AutoSave Thread.
        /// </summary>
        public void EndAutoSave()
        {
            run = false;
        }

        /// <summary>
        /// Thread zum regelmäßigen Speichern der Mesuredaten. Each write holds the lock that
        /// updateConfig takes to switch files. A file that could not be opened or written is
        /// logged as an error.
        /// </summary>
        private void saveDataThread()
        {
            try
            {
                DateTime next = DateTime.Now;

                lock (this)
                {
                    // The header must precede every record, because readers locate the records
                    // only by the separator that saveHeader writes.
                    saveHeader();
                }

                while (run)
                {
                    //Abwarten bis wieder Zeit zur nächsten Speicherung ist.
                    next = next.AddTicks(mc.Settings.GetLong("SaveInterval", TimeSpan.FromSeconds(5).Ticks));
                    lock (this)
                    {
                        saveValues();
                    }
                    // Waiting in 200 ms steps lets EndAutoSave stop the loop within about 200 ms
                    // instead of a full interval.
                    while (DateTime.Now < next && run)
                    {
                        Thread.Sleep(200);
                    }
                }
                lock (this)
                {
                    // This last pass writes the readings that arrived after the final pass in the
                    // loop.
                    saveValues();
                }
            }
            catch (Exception ex)
            {
                LogEntries.Instance.log(LogLevel.error, "CcsMeasurePersistent.saveDataThread(" + fileName + "): " + ex.GetType().ToString() + "->" + ex.Message);
            }
            finally
            {
                lock (this)
                {
                    // The file is closed under the lock even after an exception, so updateConfig
                    // never sees a half-closed file.
                    closeFile();
                }
            }
        }

        /// <summary>
        /// Speichert die Konfiguration des Messobjekts und die Messwerte in die im MeasureConfig definierte Datei.
        /// </summary>
        public void Save()
        {
            try
            {
                // Truncates the file, writes the header and every reading not yet counted in
                // lastSave, then closes the file, which resets the counters. Errors are shown to
                // the user instead of being logged.
                openFile();
                saveHeader();
                saveValues();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetType().ToString() + ": " + ex.Message);
            }
            finally
            {
                closeFile();
            }
            
        }

        /// <summary>
        /// Speichert Messdaten
        /// </summary>
        private void saveValues()
        {
            int start = 0, end = 0;
            Int16 connIndex = 0;
            List<MeasureData> buffer = new List<MeasureData>();

            foreach (IConnection conn in mc.Connections)
            {
                // The position in mc.Connections is the index that OpenMeasureConfig later uses to
                // map a record back to its connection.
                connIndex = (Int16)mc.Connections.IndexOf(conn);
                buffer.Clear();
                // Only the new slice is copied while the list is locked, and the writing happens
                // outside the lock, so producers adding readings are held up only for the copy.
                lock (mc.Data[conn])
                {
                    start = lastSave[conn];
                    end = mc.Data[conn].Count;

                    if (end > start)
                    {
                        for (int i = start; i < end; i++)
                        {
                            buffer.Add(mc.Data[conn][i]);
                        }
                        lastSave[conn] = end;
                    }
                }
                for (int i = 0; i < buffer.Count; i++)
                {
                    bw.Write(connIndex);
                    bw.Write(buffer[i].Time.ToBinary());
                    bw.Write(buffer[i].Value);
                    // The check is true for the first record and then every 3600 records (64,800
                    // bytes), so long backlogs yield to the message loop now and then.
                    if (i % 3600 == 0)
                    {
                        Application.DoEvents();
                        Thread.Sleep(1);
                    }
                }
                sw.Flush();//bw bestimmt Flush
            }
        }

        /// <summary>
        /// Speichert die Konfiguration des Messobjekts in die im MeasureConfig definierte Datei.
        /// </summary>
        private void saveHeader()
        {
            // The text is flushed before the separator is written, because the StreamWriter
            // buffers and would otherwise place the XML after the 0xFF bytes.
            sw.Write(createHeader());
            sw.Flush();
            // UInt32.MaxValue is written as four 0xFF bytes, the separator that OpenMeasureConfig
            // and recoverMeasureData search for.
            bw.Write(UInt32.MaxValue);
            bw.Flush();
        }

        private string createHeader()
        {
            // prepareXmlSerialisation must run first so that the serialised state matches the
            // current config.
            mc.prepareXmlSerialisation();
            StringWriter swStr = new StringWriter(CultureInfo.InvariantCulture);
            XmlSerializer serializerX = new XmlSerializer(typeof(MeasureConfig));
            serializerX.Serialize(swStr, mc);

            return swStr.ToString();
        }


        /// <summary>
        /// A changed SavePath takes effect at once: an open file is finished and the new one is
        /// created with the header, so the next save writes every reading into it. Holds the lock
        /// of the save thread's writes.
        /// </summary>
        public void updateConfig()
        {
            lock (this)
            {
                fileName = mc.Settings.GetStr("SavePath", "");
                if (fs != null)
                {
                    //Alten fertig speichern
                    closeFile();
                    //neuen öffnen
                    openFile();
                    saveHeader();
                }
                lastSave.Clear();

                foreach (IConnection conn in mc.Connections)
                {
                    lastSave.Add(conn, 0);
                }
            }
        }

        public static MeasureConfig OpenMeasureConfig(string path)
        {
            string ext = "";
            MeasureConfig mcR = null;
            bool headerLoaded = false;

            ext = Path.GetExtension(path);
            // All three readers share one FileStream, so the position of each depends on the
            // others' reads.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            TextReader tr = new StreamReader(fs, Encoding.UTF8);
            StringBuilder sb = new StringBuilder();
            char[] b = new char[1];
            int rep = 0;

            #region Lesen der Header
            try
            {
                // A 0xFF byte is not valid UTF-8, so the decoder returns U+FFFD (65533) for it.
                // Reading stops after four U+FFFD characters in a row. A U+FFFD is never appended
                // to the header text, and any other character resets the count.
                while (rep < 4)
                {
                    // A file without the separator ends the header unread, and so in recovery.
                    if (tr.Read(b, 0, 1) == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    if (b[0] == Convert.ToChar(65533))
                    {
                        rep++;
                    }
                    else
                    {
                        sb.Append(b[0]);
                        rep = 0;
                    }
                }
                MemoryStream ms;


                // A .cc3 header is deserialised from the string and a .mes header from its UTF-8
                // bytes. With any other extension mcR stays null, so a later access throws, and
                // because headerLoaded is false the catch falls back to recovery.
                if (ext.ToLower() == ".cc3")
                {
                    StringReader sr = new StringReader(sb.ToString());
                    XmlSerializer serializer = new XmlSerializer(typeof(MeasureConfig));

                    mcR = (MeasureConfig)serializer.Deserialize(sr);

                    mcR.finishXmlDeserialisation();
                    mcR.Settings.Set("SavePath", path);
                    headerLoaded = true;
                }

                if (ext.ToLower() == ".mes")
                {
                    ms = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));
                    XmlSerializer serializer = new XmlSerializer(typeof(MeasureConfig));

                    mcR = (MeasureConfig)serializer.Deserialize(ms);

                    mcR.finishXmlDeserialisation();
                    mcR.Settings.Set("SavePath", path);
                    headerLoaded = true;
                }

                // The StreamReader read ahead in blocks, so the stream position is rewound and the
                // separator is found again byte by byte. ReadByte throws at the end of the file if
                // there is no separator.
                br.BaseStream.Position = 0;

                rep = 0;
                while (rep < 4)
                {
                    byte myb = br.ReadByte();
                    if (myb == 255)
                    {
                        rep++;
                    }
                    else
                    {
                        rep = 0;
                    }
                }


                // i is the end offset of the next record, so a record is read only if it fits in
                // full. For example, with the separator ending at 100 and a length of 140, records
                // at 100–118 and 118–136 are read, and the trailing 4 bytes are ignored.
                for (long i = br.BaseStream.Position + 18; br.BaseStream.Length >= i; i += 18)
                {
                    Int16 index;
                    DateTime dt;
                    double val;

                    index = br.ReadInt16();
                    dt = DateTime.FromBinary(br.ReadInt64());
                    val = br.ReadDouble();

                    MeasureData md = new MeasureData(dt, val);

                    // A record whose index has no matching connection is dropped without notice.
                    try
                    {
                        mcR.Data[mcR.Connections[index]].Add(md);
                    }
                    catch (Exception)
                    {
                    }
                }
                br.Close();

                // If the header gave no start time, it becomes the earliest among the first stored
                // readings of the connections. With no readings at all it stays at MinValue.
                if (mcR.StartMeasureTime == DateTime.MinValue)
                {
                    DateTime first = DateTime.MaxValue;
                    foreach (IConnection conn in mcR.Connections)
                    {
                        if (mcR.Data[conn].Count > 0)
                        {
                            if (first > mcR.Data[conn][0].Time)
                                first = mcR.Data[conn][0].Time;
                        }
                    }
                    if (first < DateTime.MaxValue)
                        mcR.StartMeasureTime = first;
                }
            }
            catch (Exception ex)
            {
                LogEntries.Instance.log(LogLevel.error, "CCSMeasurePersistent.OpenMeasureConfig(): " + ex.GetType().ToString() + "->" + ex.Message);
                br.Close();
                // Recovery runs only when the header could not be parsed. A failure after that
                // returns the config with the records read so far.
                if (!headerLoaded)
                {
                    mcR = recoverMeasureData(path);
                }

            }
            #endregion

            return mcR;
        }

        public static MeasureConfig recoverMeasureConfig(string path)
        {
            return recoverMeasureData(path);
        }

        private static MeasureConfig recoverMeasureData(string path)
        {
            MeasureConfig mc = new MeasureConfig();
            LogEntries log = LogEntries.Instance;
            log.log(LogLevel.normal, "CCSMeasurePersistent.recoverMeasureData(" + path + ")");
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            byte[] xmlData = null;
            // The whole file is read into memory, and its length is cast to int.
            byte[] fileContent = new byte[fs.Length];
            fs.Read(fileContent, 0, (int)fs.Length);
            try
            {
                int pos = 0;

                // When the separator starts at p, the loop's pos++ runs once more, so pos becomes
                // p+1, and the +3 below gives p+4, the first record byte. For example, p=100 gives
                // 104.
                for (; xmlData == null && fileContent.Length > pos + 3; pos++)
                {
                    if (fileContent[pos] == 255 && fileContent[pos + 1] == 255 && fileContent[pos + 2] == 255 && fileContent[pos + 3] == 255)
                    {
                        xmlData = new byte[pos];
                        Array.Copy(fileContent, xmlData, pos);
                    }
                }
                pos = pos + 3;
                // With no separator xmlData stays null, the MemoryStream constructor throws, and
                // the outer catch returns the empty config.
                MemoryStream ms = new MemoryStream(xmlData);
                xmlDoc.Load(new StreamReader(ms, Encoding.UTF8));

                XmlNodeList nl = xmlDoc.SelectNodes("/MeasureConfig/ConnectionsDict/DictionaryEntry");
                Dictionary<string, Transmitter> devices = new Dictionary<string, Transmitter>();
                Dictionary<int, Channel> tempChannels = new Dictionary<int, Channel>();
                Channel chan;
                foreach (XmlNode node in nl)
                {
                    try
                    {
                        // Each entry's first child is read as "device:channel". A channel name
                        // containing "T" becomes a TChannel in °C and any other a PChannel in bar.
                        // The second child is the connection index. An entry that fails is logged
                        // and skipped, and both children are still logged after it.
                        string[] temp = node.ChildNodes[0].InnerText.Split(':');
                        if (!devices.ContainsKey(temp[0]))
                        {
                            devices.Add(temp[0], new Transmitter());
                        }
                        devices[temp[0]].ID= temp[0];
                        if (temp[1].Contains("T"))
                        {
                            chan = new TChannel(devices[temp[0]]);
                            chan.Unit = "°C";
                        }
                        else
                        {
                            chan = new PChannel(devices[temp[0]]);
                            chan.Unit = "bar";
                        }
                        chan.Number = Channel.ChannelNameToNr(temp[1]);
                        devices[temp[0]].Connections.Add(chan);
                        tempChannels.Add(int.Parse(node.ChildNodes[1].InnerText), chan);
                    }
                    catch (Exception ex)
                    {

                        log.log(LogLevel.error, "CCSMeasurePersistent.recoverMeasureData(): " + ex.GetType().ToString() + "->" + ex.Message);
                    }
                    log.log(LogLevel.normal, node.ChildNodes[0].Name + " " + node.ChildNodes[0].InnerText);
                    log.log(LogLevel.normal, node.ChildNodes[1].Name + " " + node.ChildNodes[1].InnerText);
                }
                // Channels are added in ascending index order from 0 to nl.Count+9 so that they
                // match the record indexes. Gaps are skipped and larger indexes are never added.
                // For example, 3 entries check indexes 0 to 12.
                for (int i = 0; i < nl.Count + 10; i++)
                {
                    if (tempChannels.ContainsKey(i))
                    {
                        mc.addChannel(tempChannels[i]);
                    }
                }
                // The recovery flag marks the config as rebuilt without its full header.
                mc.Settings.Set("recovery", true);
                mc.finishXmlDeserialisation();

                br.BaseStream.Position = pos;
                // As in OpenMeasureConfig, pos becomes the end offset of the next 18-byte record,
                // so a partial record at the end is not read.
                pos += 18;

                for (; br.BaseStream.Length >= pos; pos += 18)
                {
                    try
                    {
                        Int16 index;
                        DateTime dt;
                        double val;

                        index = br.ReadInt16();
                        dt = DateTime.FromBinary(br.ReadInt64());
                        val = br.ReadDouble();

                        MeasureData md = new MeasureData(dt, val);

                        // A record whose index has no recovered channel is skipped.
                        mc.Data[mc.Connections[index]].Add(md);

                    }
                    catch (Exception )
                    {
                    }
                }
                fs.Close();
            }
            catch (Exception ex)
            {
                log.log(LogLevel.error, "CCSMeasurePersistent.recoverMeasureData(): " + ex.GetType().ToString() + "->" + ex.Message);
                fs.Close();
            }
            return mc;
        }

        /// <summary>
        /// Prüft ob ein im Measuredata-Objecht enthaltener Wert
        /// bereits in einer Liste vorhanden ist.
        /// </summary>
        /// <param name="m">Measuredata-Objekt</param>
        /// <param name="lst">To Find Liste</param>
        /// <returns>true falls vorhanden, false falls nicht vorhanden.</returns>
        static private bool alreadyExists(MeasureData m, List<MeasureData> lst)
        {
            foreach (MeasureData to in lst)
            {
                // NaN never equals itself under ==, so a NaN reading counts as present only if the
                // list holds a NaN with the same time.
                if (double.IsNaN(m.Value))
                {
                    if (double.IsNaN(to.Value) && to.Time == m.Time)
                    {
                        return true;
                    }
                }
                else
                {
                    if (to.Time == m.Time && to.Value == m.Value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
