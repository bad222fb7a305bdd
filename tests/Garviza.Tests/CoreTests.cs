/*
 * Checks that the log window lists entries logged before it was created and entries logged from
 * another thread while it is open. It also checks that Settings values of several types come back
 * with their types and exact values after an XmlSerializer round trip that writes under a
 * different culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Garviza.Util;
using Garviza.Util.Forms;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issue 3: the log window (job 13) and settings that travel in the .cc3 header.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void LogFormShowsEntriesLoggedBeforeAndAfterItOpened()
        {
            // The Guid suffixes make both texts unique, so Contains cannot match an entry left by
            // another test.
            string before = "before " + Guid.NewGuid(), after = "after " + Guid.NewGuid();
            LogEntries.Instance.log(LogLevel.normal, before);
            using (LogForm form = new LogForm())
            {
                form.Show();
                // A measuring thread logs while the window is open.
                Thread worker = new Thread(() => LogEntries.Instance.log(LogLevel.error, after));
                worker.Start();
                // The window shows every entry logged so far (all earlier tests' traffic), which Mono draws slowly.
                DateTime deadline = DateTime.Now.AddSeconds(300);
                // DoEvents keeps the message loop running so the form can take in what is logged;
                // the loop ends when the worker finishes or after 300 seconds.
                while (worker.IsAlive && DateTime.Now < deadline)
                {
                    Application.DoEvents();
                }
                // Single fails if the form holds no TextBox or more than one.
                string text = form.Controls.OfType<TextBox>().Single().Text;
                form.Close();
                Assert.Contains(before, text);
                Assert.Contains(after, text);
            }
        }

        [Fact]
        public void SettingsComeBackFromXmlWithTheirTypes()
        {
            Settings s = new Settings();
            // Each value gets its own type, and each getter below reads it back by key, with a
            // default for a missing key.
            s.Set("byte", (byte)200);
            s.Set("int", -5);
            s.Set("long", 1L << 40);
            s.Set("ushort", (ushort)65000);
            s.Set("bool", true);
            // 0.1 + 0.2 is not exactly 0.3, so exact equality after the round trip shows that no
            // digits were lost in the text form.
            s.Set("double", 0.1 + 0.2);
            // Angle brackets and the ampersand must be escaped in XML and restored on reading.
            s.Set("string", "a <b> & c");
            XmlSerializer xs = new XmlSerializer(typeof(Settings));
            StringWriter w = new StringWriter();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Written on a German machine, opened on another.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                xs.Serialize(w, s);
            }
            finally
            {
                // The culture is restored before reading, so the text is read under a different
                // culture than the one it was written in.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Settings r = (Settings)xs.Deserialize(new StringReader(w.ToString()));
            Assert.Equal((byte)200, r.GetByte("byte", 0));
            Assert.Equal(-5, r.GetInt("int", 0));
            Assert.Equal(1L << 40, r.GetLong("long", 0));
            Assert.Equal((ushort)65000, r.GetUShort("ushort", 0));
            Assert.True(r.GetBool("bool", false));
            Assert.Equal(0.1 + 0.2, r.GetDouble("double", 0));
            Assert.Equal("a <b> & c", r.GetStr("string", ""));
        }
    }
}
