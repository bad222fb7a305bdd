/*
 * Checks the controls DebugClassFunctions generates for an object's public methods: one list for
 * single calls and one for sweeps. The tests drive these controls as a user would, once through
 * the main window's Debug menu against a simulated transmitter, and once through min/max and sweep
 * runs of a local method. The UI tests run the work and then call Application.DoEvents in a loop
 * until a result shows or a deadline passes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Garviza.Debug;
using Garviza.Util;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issues 7 and 13: the generated per-method controls (job 14), opened from the main window.
    /// </summary>
    public class DebugTests
    {
        /// <summary>
        /// The object whose methods get controls.
        /// </summary>
        public class Target
        {
            /// <summary>
            /// The property's get and set methods are missing from the expected names, so accessors
            /// get no controls.
            /// </summary>
            public int Value { get; set; }

            public int Minus(int a, int b)
            {
                return a - b;
            }

            public void Reset()
            {
            }

            /// <summary>
            /// DisableDebug keeps Hidden out of both lists.
            /// </summary>
            [DisableDebug]
            public void Hidden()
            {
            }
        }

        [Fact]
        public void OneSingleAndOneSweepControlPerPublicMethod()
        {
            DebugClassFunctions f = new DebugClassFunctions(new Target());
            // The methods inherited from object are expected alongside Minus and Reset; both lists
            // are sorted ordinally before comparing, so the order in which controls are made does
            // not matter.
            string[] expected = { "Equals", "GetHashCode", "GetType", "Minus", "Reset", "ToString" };
            Assert.Equal(expected, f.Functions.Select(title).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(expected, f.SweepFunctions.Select(title).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>
        /// The Debug menu of the main window opens the functions of the found transmitter's
        /// protocol object, and a single call goes over the line to the transmitter.
        /// </summary>
        [Fact]
        public void DebugMenuCallsTheFoundTransmitter()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Program.init();
                MainForm form = new MainForm();
                try
                {
                    form.Show();
                    // Searches address 1 on the simulator's TCP port; the Debug menu then works on
                    // the found transmitter's protocol object.
                    form.search("127.0.0.1:" + sim.Port, 1);
                    // The item is found by its translated text, with the German text as the
                    // fallback, so the lookup follows whatever language is active.
                    string text = Translator.Instance.translate("menuDebugFunctions", "Debug-Funktionen");
                    // Searches the items under every top-level menu; Single fails if no item or
                    // more than one has that text.
                    form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).Single(m => m.Text == text).PerformClick();
                    DebugForm debug = form.OwnedForms.OfType<DebugForm>().Single();
                    // The F69 control sits on the first tab. Its argument object is of a generated
                    // type, so the address is set by reflection.
                    DebugFunctionControl f69 = ((TabControl)debug.Controls[0]).TabPages[0].Controls[0].Controls.OfType<DebugFunctionControl>().Single(c => title(c) == "F69");
                    Control box = f69.Controls.OfType<GroupBox>().Single();
                    object args = box.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                    args.GetType().GetProperty("address").SetValue(args, (byte)1);
                    box.Controls.OfType<Button>().Single().PerformClick();
                    Control result = box.Controls["result_tb"], error = box.Controls["error_tb"];
                    DateTime deadline = DateTime.Now.AddSeconds(30);
                    // The answer arrives later, so messages are pumped until either box is filled
                    // or 30 seconds pass.
                    while (result.Text == "" && error.Text == "" && DateTime.Now < deadline)
                    {
                        Application.DoEvents();
                    }
                    Assert.Equal("", error.Text);
                    // 100001 is the serial the other tests also read from ts30.txt.
                    Assert.Equal("100001", result.Text);
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            }
        }

        /// <summary>
        /// A method with long, byte[] and char parameters, for the sweep control.
        /// </summary>
        public class SweepTarget
        {
            public long Pass(long a, byte[] b, char c)
            {
                return a;
            }
        }

        /// <summary>
        /// Min/max and sweep runs of that method: every run reaches it (zero as a long, the
        /// byte[] as null, the char by its bounds).
        /// </summary>
        [Fact]
        public void SweepRunsLongByteArrayAndCharParameters()
        {
            // Only Pass is used; its parameters are the long, byte[] and char types that the sweep
            // has to produce values for.
            DebugFunctionSweepControl sweep = new DebugClassFunctions(new SweepTarget()).SweepFunctions.Single(c => title(c) == "Pass");
            Form form = new Form();
            form.Controls.Add(sweep);
            try
            {
                form.Show();
                Control box = sweep.Controls.OfType<GroupBox>().Single();
                Button run = box.Controls.OfType<Button>().Single();
                foreach (string mode in new[] { "minMax_rdio", "sweep_rdio" })
                {
                    ((RadioButton)box.Controls[mode]).Checked = true;
                    run.PerformClick();
                    DateTime deadline = DateTime.Now.AddSeconds(30);
                    // The run button stays disabled while a run is going, so its coming back marks
                    // the end of the run, or the 30-second deadline does.
                    while (!run.Enabled && DateTime.Now < deadline)
                    {
                        Application.DoEvents();
                    }
                    // The expected call counts are 16 for min/max and 3 for sweep; an empty error
                    // box means no call failed.
                    Assert.Equal(mode == "minMax_rdio" ? "16" : "3", box.Controls["testCnt_tb"].Text);
                    Assert.Equal("", box.Controls["error_tb"].Text);
                }
            }
            finally
            {
                form.Close();
                form.Dispose();
            }
        }

        /// <summary>
        /// Each generated control shows its method's name as the text of its only group box; Single
        /// fails otherwise.
        /// </summary>
        private static string title(Control c)
        {
            return c.Controls.OfType<GroupBox>().Single().Text;
        }
    }
}
