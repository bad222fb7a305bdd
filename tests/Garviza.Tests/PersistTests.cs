using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Threading;
using Garviza.Device;
using Garviza.Measurement;
using Garviza.Measurement.Export;
using Garviza.Util;
using OfficeOpenXml;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Jobs 7 to 10 (issue 10): auto-save to .cc3, open it again (also with a damaged header), export to CSV and Excel.
    /// </summary>
    public class PersistTests
    {
        /// <summary>
        /// An auto-saved measurement opens (not by recovery) with the same transmitter, channels,
        /// units, times and values, and its CSV lines and Excel cells hold those values.
        /// </summary>
        [Fact]
        public void SavesOpensAndExports()
        {
            string path = Temp(".cc3"), csv = Temp(".csv"), xlsx = Temp(".xlsx");
            try
            {
                MeasureConfig mc = SavedMeasurement(path);
                MeasureConfig opened = CcsMeasurePersistent.OpenMeasureConfig(path);
                Assert.False(opened.Settings.GetBool("recovery", false));
                Assert.Equal(new[] { "200001 (LEO 1x)" }, opened.MeasureDevices.Select(d => d.Name));
                Assert.Equal(new[] { "P1", "T" }, opened.Connections.Select(c => c.Name));
                Assert.Equal(new[] { "bar", "°C" }, opened.Connections.Select(c => c.Unit));
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(mc.Data[mc.Connections[i]].Select(d => d.Time), opened.Data[opened.Connections[i]].Select(d => d.Time));
                    Assert.Equal(mc.Data[mc.Connections[i]].Select(d => d.Value), opened.Data[opened.Connections[i]].Select(d => d.Value));
                }

                ExportCsv.Export(csv, opened);
                string[][] rows = File.ReadAllLines(csv).Skip(6).Select(l => l.Split(';')).ToArray();
                // In mbar: the pressure channel is converted, the temperature channel is not.
                UnitCalculator uc = UnitCalculator.Instance;
                Unit bar = Units.Get("bar", 1);
                uc.selectUnit(Units.Get("mbar", 1000));
                try
                {
                    ExportExcel.Export(xlsx, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, opened);
                }
                finally
                {
                    uc.selectUnit(bar);
                }
                using (ExcelPackage xl = new ExcelPackage(new FileInfo(xlsx)))
                {
                    ExcelWorksheet sheet = xl.Workbook.Worksheets.First();
                    for (int i = 0; i < 2; i++)
                    {
                        var data = opened.Data[opened.Connections[i]];
                        Assert.Equal(data.Count, rows.Length);
                        for (int r = 0; r < data.Count; r++)
                        {
                            double v = data[r].Value;
                            Assert.Equal(double.IsNaN(v) ? "#NV" : v.ToString(), rows[r][2 * i + 1]);
                            Assert.Equal(double.IsNaN(v) ? (object)"#NV" : i == 0 ? v * 1000 : v, sheet.Cells[6 + r, 2 * i + 2].Value);
                        }
                    }
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(csv);
                File.Delete(xlsx);
            }
        }

        /// <summary>
        /// A .cc3 whose XML header no longer deserialises is recovered from its connection entries with its values.
        /// </summary>
        [Fact]
        public void RecoversFileWithDamagedHeader()
        {
            string path = Temp(".cc3");
            try
            {
                MeasureConfig mc = SavedMeasurement(path);
                byte[] file = File.ReadAllBytes(path);
                byte[] tag = Encoding.ASCII.GetBytes("<MeasureIntervallSerialize>");
                int at = Enumerable.Range(0, file.Length - tag.Length).First(i => file.Skip(i).Take(tag.Length).SequenceEqual(tag)) + tag.Length;
                file[at] = (byte)'x';
                File.WriteAllBytes(path, file);

                MeasureConfig recovered = CcsMeasurePersistent.OpenMeasureConfig(path);
                Assert.True(recovered.Settings.GetBool("recovery", false));
                Assert.Equal(new[] { "P1", "T" }, recovered.Connections.Select(c => c.Name));
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(mc.Data[mc.Connections[i]].Select(d => d.Value), recovered.Data[recovered.Connections[i]].Select(d => d.Value));
                }

                // Cut inside the header, the file has no separator: an empty config, not an endless read.
                File.WriteAllBytes(path, file.Take(at).ToArray());
                MeasureConfig cut = null;
                Assert.True(Ends(() => cut = CcsMeasurePersistent.OpenMeasureConfig(path)));
                Assert.Empty(cut.Connections);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A save path changed during auto-save gets a whole file; a saver made from that file saves it back
        /// (a LEO 1x, whose unit list comes back empty from the file).
        /// </summary>
        [Fact]
        public void SavesUnderAChangedPathAndSavesAnOpenedFileBack()
        {
            string path = Temp(".cc3"), moved = Temp(".cc3");
            try
            {
                MeasureConfig mc;
                using (var sim = new Sim("leo1x.txt"))
                {
                    mc = Measurements.Run(sim.Find(3), "P1", "T", null);
                    mc.Settings.Set("SavePath", path);
                    mc.Settings.Set("EnableSaving", true);
                    CcsMeasurePersistent saver = new CcsMeasurePersistent(mc);
                    DataPersistent.Instance.addSaver(mc, saver);
                    try
                    {
                        mc.startMeasure();
                        Measurements.Until(() => mc.Connections.All(c => mc.Data[c].Count >= 3));
                        mc.Settings.Set("SavePath", moved);
                        saver.updateConfig();
                        // Already started: this waits for values and stops.
                        Measurements.StartAndStop(mc);
                        Measurements.Until(() => Closed(moved));
                    }
                    finally
                    {
                        DataPersistent.Instance.removeSaver(mc);
                    }
                }
                for (int n = 0; n < 2; n++)
                {
                    MeasureConfig opened = CcsMeasurePersistent.OpenMeasureConfig(moved);
                    Assert.False(opened.Settings.GetBool("recovery", false));
                    for (int i = 0; i < 2; i++)
                    {
                        Assert.Equal(mc.Data[mc.Connections[i]].Select(d => d.Value), opened.Data[opened.Connections[i]].Select(d => d.Value));
                    }
                    CcsMeasurePersistent again = new CcsMeasurePersistent(moved);
                    again.StartAutoSave();
                    again.EndAutoSave();
                    Measurements.Until(() => Closed(moved));
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(moved);
            }
        }

        /// <summary>
        /// Auto-save to a path that cannot be created logs an error (and does not end the program).
        /// </summary>
        [Fact]
        public void LogsAutoSaveToAPathThatCannotBeCreated()
        {
            string path = Path.Combine(Temp(""), "missing.cc3");
            MeasureConfig mc = new MeasureConfig();
            mc.Settings.Set("SavePath", path);
            mc.Settings.Set("EnableSaving", true);
            CcsMeasurePersistent saver = new CcsMeasurePersistent(mc);
            saver.StartAutoSave();
            saver.EndAutoSave();
            Measurements.Until(() => LogEntries.Instance.Logs.Any(l => l.Level == LogLevel.error && l.Message.Contains(path)));
        }

        /// <summary>
        /// A relative time past a day is exported, with its hours counted on.
        /// </summary>
        [Fact]
        public void ExportsExcelTimesPastADay()
        {
            MeasureConfig mc = new MeasureConfig();
            PChannel p = new PChannel(new Transmitter());
            p.Unit = "bar";
            mc.addChannel(p);
            mc.UseRelativeTime = true;
            mc.StartMeasureTime = new DateTime(2024, 1, 1);
            mc.Data[p].Add(new MeasureData(mc.StartMeasureTime.AddHours(26.5), 1.5));
            string xlsx = Temp(".xlsx");
            try
            {
                Assert.True(Ends(() => ExportExcel.Export(xlsx, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, mc)));
                using (ExcelPackage xl = new ExcelPackage(new FileInfo(xlsx)))
                {
                    ExcelRange cell = xl.Workbook.Worksheets.First().Cells[6, 1];
                    Assert.Equal(26.5 / 24, cell.GetValue<double>(), 9);
                    Assert.Equal("[hh]:mm:ss.000", cell.Style.Numberformat.Format);
                }
            }
            finally
            {
                File.Delete(xlsx);
            }
        }

        /// <summary>
        /// Runs the action on its own thread: true if it ends within 20 s (a failed export waits in its message box,
        /// an endless read never ends).
        /// </summary>
        private static bool Ends(Action action)
        {
            Thread t = new Thread(() => action());
            t.IsBackground = true;
            t.Start();
            return t.Join(20000);
        }

        private static bool Closed(string path)
        {
            try
            {
                new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Measures P1 and T of the stand-in's LEO 1x (its unused unit names hold 0 bytes) with auto-save to the path until the run has
        /// ended and the saver has closed the file.
        /// </summary>
        private static MeasureConfig SavedMeasurement(string path)
        {
            using (var sim = new Sim("leo1x.txt"))
            {
                MeasureConfig mc = Measurements.Run(sim.Find(3), "P1", "T", path);
                try
                {
                    Measurements.StartAndStop(mc);
                    Measurements.Until(() => Closed(path));
                }
                finally
                {
                    DataPersistent.Instance.removeSaver(mc);
                }
                return mc;
            }
        }

        private static string Temp(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "garviza-" + Guid.NewGuid().ToString("N") + extension);
        }
    }
}
