using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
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
            }
            finally
            {
                File.Delete(path);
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
                    Measurements.Until(() =>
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
                    });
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
