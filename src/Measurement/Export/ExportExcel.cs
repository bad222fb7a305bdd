/*
 * Writes a measurement configuration to an Excel workbook with EPPlus in one static call. Rows 1
 * to 3 hold name, description and measure interval; row 5 holds two headline cells per connection,
 * time and value, and from row 6 on each row carries the readings with the same index from every
 * connection. Column pairs are coloured light blue and light salmon in turn, following the order
 * of mc.Connections, in both headline and data. Bar values go through the shared UnitCalculator,
 * whose selected unit also labels the P1, P2 and P1-P2 headlines. Any exception in the main block
 * shows a message box and skips saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Garviza.Util;
using Garviza.Measurement;
using System.Windows.Forms;
using System.Drawing;


namespace Garviza.Measurement.Export
{
    public class ExportExcel  
    {
        /// <summary>
        /// millisecond_separator goes between the seconds and milliseconds of the interval text; if
        /// parsing that text fails, the current culture's decimal separator is tried once instead.
        /// </summary>
        public static void Export(string fileName, string millisecond_separator, MeasureConfig mc)
        {
            UnitCalculator uc = UnitCalculator.Instance;
            

            // EPPlus opens the file if it already exists; adding a sheet whose name is already in
            // it raises an exception that ends in the outer catch.
            FileInfo newFile = new FileInfo(fileName);
            using (ExcelPackage pck = new ExcelPackage(newFile))
            {
                try
                {
                    //set file author 
                    pck.Workbook.Properties.Author = "CCS30";
                    pck.Workbook.Properties.Title = "CCS30 Excel Export";
                    //adding worksheet   
                    ExcelWorksheets sheets = pck.Workbook.Worksheets;
                    string name = "CCS30Export - ";

                    // The sheet name ends in today's date in the current culture's short date
                    // format.
                    ExcelWorksheet worksheet = sheets.Add(name + DateTime.Now.ToShortDateString());

                    // row is the header block's first row; rowStart + 3 gives headline row 5, and
                    // data starts at the fixed row 6, so row 4 stays empty.
                    Int32 col = 1;
                    Int32 row = 1;
                    Int32 rowStart = 2;
                    Int32 MaxValues = mc.Connections.Count;
                    Int32 MaxRow = 0;
                    String intervalText;
                    TimeSpan duration;


                    //Name
                    worksheet.Cells[row, 1].Value = "Name";
                    worksheet.Cells[row, 2].Value = mc.Name;
                    //Description 
                    worksheet.Cells[row + 1, 1].Value = "Description";
                    worksheet.Cells[row + 1, 2].Value = mc.Description;
                    //MeasureInterval 
                    worksheet.Cells[row + 2, 1].Value = "Measure - Intervall";
                    // The interval is rebuilt as text so that TimeSpan.Parse can read it. For
                    // example, 1 h 2 min 3 s 45 ms with "." as the separator gives "1:02:03.045".
                    // Number formats are stored with "." whatever the separator; Excel shows the
                    // reader's own.
                    intervalText = string.Format("{0}:{1:00}:{2:00}{3}{4:000}", mc.MeasureInterval.Hours, mc.MeasureInterval.Minutes, mc.MeasureInterval.Seconds, millisecond_separator, mc.MeasureInterval.Milliseconds);
                    // The cell holds a real TimeSpan shown as hh:mm:ss.000; if parsing fails here,
                    // the cell stays empty until the retry below.
                    try
                    {

                        duration = TimeSpan.Parse(intervalText);
                        worksheet.Cells[row + 2, 2].Value = duration;
                        worksheet.Cells[row + 2, 2].Style.Numberformat.Format = "hh:mm:ss.000";
                    }
                    catch (Exception)
                    {
                        string cultureSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                        // When the given separator already matches the culture's, there is no
                        // retry, and B3 stays empty without any message.
                        if (millisecond_separator != cultureSeparator)
                        {


                            millisecond_separator = cultureSeparator;
                            intervalText = string.Format("{0}:{1:00}:{2:00}{3}{4:000}", mc.MeasureInterval.Hours, mc.MeasureInterval.Minutes, mc.MeasureInterval.Seconds, millisecond_separator, mc.MeasureInterval.Milliseconds);
                            try
                            {
                                duration = TimeSpan.Parse(intervalText);
                                worksheet.Cells[row + 2, 2].Value = duration;
                                worksheet.Cells[row + 2, 2].Style.Numberformat.Format = "hh:mm:ss.000";
                            }
                            catch (Exception)
                            {
                                // The export still carries on after this message; only the
                                // interval cell is left empty.
                                MessageBox.Show("Error Excel Export -Please Check Settings for Millisecond- Separator ! ");
                            }

                        }

                    }

                    List<IConnection> connections = new List<IConnection>();
                    foreach (List<MeasureData> l in mc.Data.Values)
                    {
                        MaxRow = Math.Max(MaxRow, l.Count);
                    }
                    connections.AddRange(mc.Data.Keys);
                    connections.Sort(new ConnectionComparerSN<IConnection>());
                    // Starting at 0 lets the first increment below land on column 1.
                    col = 0;

                    //Headline
                    Int32 i = 0;
                    // Each connection takes two adjacent columns, time then value; the first
                    // connection is light blue, the second light salmon, the third light blue
                    // again, and so on.
                    foreach (IConnection c in mc.Connections)
                    {
                        Color CCol;
                        if ((i % 2) == 0)
                        {
                            CCol = Color.LightBlue;
                        }
                        else
                        {
                            CCol = Color.LightSalmon;
                        }
                        i++;

                        // Only P1, P2 and P1-P2 take their unit label from
                        // UnitCalculator.SelectedUnit; every other connection shows its own Unit.
                        if (c.Name == "P1" | c.Name == "P2" | c.Name == "P1-P2")
                        {
                            col = col + 1;
                            worksheet.Cells[rowStart + 3, col].Value = "Time SN:" + c.MeasureDevice.Name.ToString() + ":" + c.Name.ToString();
                            worksheet.Cells[rowStart + 3, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[rowStart + 3, col].Style.Fill.BackgroundColor.SetColor(CCol);

                            col = col + 1;

                            worksheet.Cells[rowStart + 3, col].Value = "SN:" + c.MeasureDevice.Name.ToString() + ":" + c.Name.ToString() + " " + uc.SelectedUnit.ToString();
                            worksheet.Cells[rowStart + 3, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[rowStart + 3, col].Style.Fill.BackgroundColor.SetColor(CCol);
                        }
                        else
                        {
                            col = col + 1;
                            worksheet.Cells[rowStart + 3, col].Value = "Time SN:" + c.MeasureDevice.Name.ToString() + ":" + c.Name.ToString();
                            worksheet.Cells[rowStart + 3, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[rowStart + 3, col].Style.Fill.BackgroundColor.SetColor(CCol);

                            col = col + 1;                     
                            worksheet.Cells[rowStart + 3, col].Value = "SN:" + c.MeasureDevice.Name.ToString() + ":" + c.Name.ToString() + " " + c.Unit;
                            worksheet.Cells[rowStart + 3, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[rowStart + 3, col].Style.Fill.BackgroundColor.SetColor(CCol);
                        }
                    }




                    //Data
                    Int32 MaxLength = 0;
                    // Counts are cached per connection so the row loop can test whether a series
                    // has a reading at an index without looking it up again; every connection in
                    // mc.Connections needs an entry in mc.Data.
                    Dictionary<IConnection, Int32> connectionCounts = new Dictionary<IConnection,Int32> ();  
                    foreach (IConnection connection in mc.Connections)
                    {
                        connectionCounts.Add(connection,mc.Data[connection].Count);
                        MaxLength = Math.Max(MaxLength, mc.Data[connection].Count);
                    }


                    // One sheet row per reading index, up to the longest series. For example, with
                    // series of 3 and 5 readings, rows 6 to 10 are written, and the shorter series
                    // fills only rows 6 to 8.
                    for (Int32 readingIndex = 0;readingIndex < MaxLength;readingIndex++)
                    {
                        col = 0;
                        for (Int32 connectionIndex = 0;connectionIndex < mc.Connections.Count;connectionIndex++)
                        {
                            Color CCol;
                            // The colour follows connectionIndex by the same rule as the headline,
                            // so each data column matches its header colour.
                            if ((connectionIndex % 2) == 0)
                            {
                                CCol = Color.LightBlue;
                            }
                            else
                            {
                                CCol = Color.LightSalmon;
                            }
                            IConnection connection = mc.Connections[connectionIndex];
                            if (connectionCounts[connection] > readingIndex)
                            {
                               MeasureData record = mc.Data[connection][readingIndex];
                                //relative or absolut
                                if (mc.UseRelativeTime)
                                {
                                    // Relative time is measured from mc.StartMeasureTime, so a
                                    // reading taken exactly at that moment shows 0:00:00.000.
                                    TimeSpan t0 = record.Time - mc.StartMeasureTime;
                                    // Days are folded into the hour count so that durations past
                                    // 24 h keep counting. For example, 1 day 2 h 5 min shows as
                                    // "26:05:00.000".
                                    Int32 hours = t0.Days * 24 + t0.Hours;

                                    col = col + 1;
                                    // The TimeSpan constructor accepts hours above 23, and the
                                    // [hh] format below shows the total hours rather than wrapping
                                    // at a day.
                                    duration = new TimeSpan(0, hours, t0.Minutes, t0.Seconds, t0.Milliseconds);
                                    worksheet.Cells[6 + readingIndex, col].Value = duration;
                                    worksheet.Cells[6 + readingIndex, col].Style.Numberformat.Format = "[hh]:mm:ss.000";
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.BackgroundColor.SetColor(CCol);
                                }
                                else
                                {
                                    col = col + 1;

                                    // Absolute mode writes the reading's own timestamp with a
                                    // day.month.year format that includes milliseconds.
                                    worksheet.Cells[6 + readingIndex, col].Value = record.Time;
                                    worksheet.Cells[6 + readingIndex, col].Style.Numberformat.Format = "dd.mm.yyyy hh:mm:ss.000";
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.BackgroundColor.SetColor(CCol);
                                }
                                // A NaN reading becomes the text "#NV" instead of a number, still
                                // coloured but without a number format.
                                if (Double.IsNaN(record.Value))
                                {
                                    col = col + 1;
                                    worksheet.Cells[6 + readingIndex, col].Value = "#NV";
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.BackgroundColor.SetColor(CCol);
                                }
                                else
                                {
                                    col = col + 1;

                                    // The choice rests on the connection's Unit text: exactly
                                    // "bar" is converted by barToValue, and any other unit is
                                    // written as measured.
                                    if (mc.Connections[connectionIndex].Unit.ToString() == "bar")
                                    {
                                        worksheet.Cells[6 + readingIndex, col].Value = uc.barToValue(record.Value);
                                    } else {
                                        worksheet.Cells[6 + readingIndex, col].Value = record.Value;
                                    }

                                    // Seven decimal places, so 1.5 shows as 1.5000000.
                                    worksheet.Cells[6 + readingIndex, col].Style.Numberformat.Format = "0.0000000";
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    worksheet.Cells[6 + readingIndex, col].Style.Fill.BackgroundColor.SetColor(CCol);
                                }
                            }
                            else
                            {
                                // A series with no reading at this index leaves both its cells
                                // empty; skipping two columns keeps the following connections
                                // under their own headlines.
                                col = col + 2;
                                continue;
                            }
                        }

                    }

                    // Saving is reached only if every step above succeeded; the using block
                    // disposes the package either way.
                    pck.Save();
                }
                catch (Exception)
                {
                    // Any failure in the block, such as a connection without a data entry or a
                    // clashing sheet name, ends here with a generic message and no saved file.
                    MessageBox.Show("Error Excel Export");
                }

            }
        }
    }
}
