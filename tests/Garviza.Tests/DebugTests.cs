using System;
using System.Linq;
using System.Windows.Forms;
using Garviza.Debug;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issue 7: the generated per-method controls (job 14).
    /// </summary>
    public class DebugTests
    {
        /// <summary>
        /// The object whose methods get controls.
        /// </summary>
        public class Target
        {
            public int Value { get; set; }

            public int Minus(int a, int b)
            {
                return a - b;
            }

            public void Reset()
            {
            }

            [DisableDebug]
            public void Hidden()
            {
            }
        }

        [Fact]
        public void OneSingleAndOneSweepControlPerPublicMethod()
        {
            DebugClassFunctions f = new DebugClassFunctions(new Target());
            string[] expected = { "Equals", "GetHashCode", "GetType", "Minus", "Reset", "ToString" };
            Assert.Equal(expected, f.Functions.Select(title).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(expected, f.SweepFunctions.Select(title).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ButtonShowsTheResultForTheArgumentsInTheGrid()
        {
            DebugFunctionControl minus = new DebugClassFunctions(new Target()).Functions.Single(c => title(c) == "Minus");
            using (Form form = new Form())
            {
                form.Controls.Add(minus);
                form.Show();
                Control box = minus.Controls.OfType<GroupBox>().Single();
                object args = box.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                args.GetType().GetProperty("a").SetValue(args, 50);
                args.GetType().GetProperty("b").SetValue(args, 8);
                box.Controls.OfType<Button>().Single().PerformClick();
                Control result = box.Controls["result_tb"];
                DateTime deadline = DateTime.Now.AddSeconds(30);
                while (result.Text != "42" && DateTime.Now < deadline)
                {
                    Application.DoEvents();
                }
                form.Close();
                Assert.Equal("42", result.Text);
            }
        }

        private static string title(Control c)
        {
            return c.Controls.OfType<GroupBox>().Single().Text;
        }
    }
}
