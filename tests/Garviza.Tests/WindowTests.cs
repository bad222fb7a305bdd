/*
 * Starts the main window the way the program does, searches a simulated TS30 at a local TCP port,
 * and checks that the transmitter is selected and that every variable shows up in the variable
 * list.
 */
using System.Linq;
using System.Windows.Forms;
using Garviza.Device;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Jobs 1 to 3 (issues 9 and 10): the main window, started as the program starts it, finds the stand-in's transmitter and lists its variables.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void SearchListsTransmitterWithItsVariables()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Program.init();
                MainForm form = new MainForm();
                try
                {
                    form.Show();
                    // Pending window messages are pumped so the shown form finishes loading before
                    // the search.
                    Application.DoEvents();
                    Transmitter t = form.search("127.0.0.1:" + sim.Port, 1);
                    Application.DoEvents();

                    Assert.Equal(100001, t.SN);
                    Assert.Same(t, form.TransmitterList.SelectedItem);
                    ListViewItem[] items = form.VariableList.Items.Cast<ListViewItem>().ToArray();
                    // The list has one row for each transmitter variable plus one for each
                    // variable of every channel.
                    Assert.Equal(t.Vars.Count + t.Channels.Values.Sum(c => c.Vars.Count), items.Length);
                    Assert.Equal("1", items.Single(i => i.Text == "P1.gain").SubItems[1].Text);
                    // Each row's Tag holds the TVar itself, not a copy of its text.
                    Assert.Same(t.Vars["userValue 1"], items.Single(i => i.Text == "userValue 1").Tag);
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            }
        }
    }
}
