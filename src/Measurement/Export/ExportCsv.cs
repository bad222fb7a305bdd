/*
 * Writes a measure config's recorded series to a semicolon-separated text file. The file starts
 * with name, description and interval rows, followed by blank lines and a title row that has two
 * columns per connection, one for time and one for value. After that, row i holds the i-th sample
 * of every connection in the order of mc.Connections. A series with fewer samples gets empty cells
 * once its samples run out. Times are written either relative to the measurement start or as
 * absolute timestamps, depending on UseRelativeTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garviza.Util;

namespace Garviza.Measurement.Export{
    public class ExportCsv{
        /// <summary>
        /// export measure data as csv 
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="mc">measure config</param>
        public static void Export(String fileName, MeasureConfig mc) {

            // file make clean 
            if (File.Exists(fileName)) {
                // File.OpenWrite does not truncate an existing file, so deleting it first keeps a
                // longer old file from leaving its tail behind.
                File.Delete(fileName);
            }
            FileStream fs = File.OpenWrite(fileName);
            StreamWriter sw = new StreamWriter(fs);

            int maxValueCount = 0;
            

            //write header data
            sw.WriteLine("Name;" + mc.Name + ";");
            sw.WriteLine("Description;" + mc.Description + ";");
            // The interval is written with TimeSpan's default text form.
            sw.WriteLine("Measure-Intervall;" + mc.MeasureInterval + ";");
            //extra line
            sw.WriteLine(";;");

            List<IConnection> conList = new List<IConnection>();

            //count max measures per channel
            foreach(List<MeasureData> valueList in mc.Data.Values){
                maxValueCount = Math.Max(maxValueCount, valueList.Count);
            }
            conList.AddRange(mc.Data.Keys);
            conList.Sort(new ConnectionComparerSN<IConnection>());

            //write column titles

            String columnValue = "";
            sw.WriteLine(columnValue);
            columnValue = "";
            for (int i = 0; i < mc.Connections.Count; i++) {
                IConnection c = mc.Connections[i];
                // For a device named D1 with channel P in unit bar, this adds "Time
                // SN:D1:P;SN:D1:P bar;".
                columnValue = columnValue + "Time SN:" + c.MeasureDevice.Name.ToString() + ":" + c.Name + ";SN:" + c.MeasureDevice.Name.ToString() + ":" + c.Name + " " + c.Unit + ";";
            }
            sw.WriteLine(columnValue);

            //write measure data
            int rowCount = 0;
            Dictionary<IConnection, int> valueCountList = new Dictionary<IConnection, int>();
            foreach(IConnection c in mc.Connections){
                valueCountList.Add(c, mc.Data[c].Count);
                // The row count is the length of the longest series. Each connection must have an
                // entry in mc.Data or this lookup throws; addChannel creates that entry.
                rowCount = Math.Max(rowCount, mc.Data[c].Count);
            }
            String last_column_value = "";
            for (int i = 0; i < rowCount; i++) {
                columnValue = "";
                for (int j = 0; j < mc.Connections.Count; j++)
                { 
                    IConnection c = mc.Connections[j];
                    // A series that has run out of samples gets two empty cells, so the columns of
                    // the other connections stay aligned.
                    if (valueCountList[c] > i) {
                        MeasureData md = mc.Data[c][i];
                        if (mc.UseRelativeTime)
                        {
                            TimeSpan ts = md.Time - mc.StartMeasureTime;
                            // Days are folded into the hour count, so a span of 1 day, 2 h, 3 min
                            // and 4.005 s is written as "26:03:04.005".
                            int h = ts.Days * 24 + ts.Hours;
                            columnValue = columnValue + h.ToString("#0") + ":"+ts.Minutes.ToString("00")+":"+ ts.Seconds.ToString("00")+"."+ts.Milliseconds.ToString("000")+";";
                        }
                        else
                        {
                            // DateTime.ToString uses the current culture and has no milliseconds,
                            // so the milliseconds are appended after a dot.
                            columnValue = columnValue + md.Time.ToString() + "." + md.Time.Millisecond.ToString("000") + ";";
                        }
                        if (double.IsNaN(md.Value))
                        {
                            // A NaN value marks a failed reading or a gap and is written as "#NV".
                            columnValue = columnValue + "#NV;";
                        }
                        else
                        {
                            columnValue = columnValue + md.Value.ToString() + ";";
                        }
                    } else { columnValue = columnValue + ";;"; }
                }
                if (columnValue != last_column_value) { sw.WriteLine(columnValue); }
                else { sw.Write("same;"); }
                last_column_value = columnValue;
            }

            // The writer's buffer is flushed into the stream before the stream is closed, so the
            // last rows reach the file.
            sw.Flush();
            fs.Flush();
            fs.Close();
            
        }
    }
}
