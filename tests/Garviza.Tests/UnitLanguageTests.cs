using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garviza.Util;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Jobs 11 and 12 (issue 10): the display unit (conversion, combos in step) and the language files.
    /// </summary>
    public class UnitLanguageTests
    {
        [Fact]
        public void ConvertsBothWaysWithFactorAndOffset()
        {
            UnitCalculator uc = UnitCalculator.Instance;
            Unit u = uc.addUnit(new Unit("test-unit", 2.0, 1.0));
            try
            {
                int index = uc.Units.IndexOf(u);
                Assert.Equal(7.0, uc.barToValue(3.0, index));
                Assert.Equal(3.0, uc.valueToBar(7.0, index));
                Assert.True(double.IsNaN(uc.barToValue(double.NaN, index)));
            }
            finally
            {
                uc.Units.Remove(u);
            }
        }

        /// <summary>
        /// Choosing a unit in one registered combo selects it and shows it in the other.
        /// </summary>
        [Fact]
        public void UnitCombosStayInStep()
        {
            UnitCalculator uc = UnitCalculator.Instance;
            Unit bar = Units.Get("bar", 1), mbar = Units.Get("mbar", 1000);
            uc.selectUnit(bar);
            ToolStripComboBox first = new ToolStripComboBox(), second = new ToolStripComboBox();
            uc.registerUnitCombo(first);
            uc.registerUnitCombo(second);
            try
            {
                first.SelectedItem = mbar;
                Assert.Same(mbar, uc.SelectedUnit);
                Assert.Same(mbar, second.SelectedItem);
            }
            finally
            {
                uc.removeUnitCombo(first);
                uc.removeUnitCombo(second);
                uc.selectUnit(bar);
            }
        }

        /// <summary>
        /// A .lang file is selected by its languageName and by its path; an unknown name gives the defaults.
        /// The file may only be read: another reader holds it open and lets others only read it.
        /// </summary>
        [Fact]
        public void SelectsLanguageFileByNameAndByPath()
        {
            Translator tr = Translator.Instance;
            string dir = Path.Combine(Path.GetTempPath(), "garviza-lang-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "test.lang");
            File.WriteAllText(file, "languageName=Testsprache\ngreeting=Hello test\n");
            string oldDir = tr.LanguageDirectoryPath;
            try
            {
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    tr.LanguageDirectoryPath = dir;
                    tr.SelectedLanguage = "Testsprache";
                    Assert.Equal("Hello test", tr.translate("greeting", "Hallo"));

                    tr.SelectedLanguage = "Unbekannt";
                    Assert.Equal("Hallo", tr.translate("greeting", "Hallo"));

                    tr.SelectedLanguage = file;
                    Assert.Equal("Testsprache", tr.SelectedLanguage);
                    Assert.Equal("Hello test", tr.translate("greeting", "Hallo"));
                }
            }
            finally
            {
                tr.SelectedLanguage = "";
                tr.Languages.Remove("Testsprache");
                if (oldDir != null)
                {
                    tr.LanguageDirectoryPath = oldDir;
                }
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>
    /// The units the tests need, added to UnitCalculator.Instance only when absent.
    /// </summary>
    internal static class Units
    {
        public static Unit Get(string name, double factor)
        {
            return UnitCalculator.Instance.Units.FirstOrDefault(u => u.Name == name) ?? UnitCalculator.Instance.addUnit(new Unit(name, factor));
        }
    }
}
