using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Garviza.Util;
using Garviza.Util.Forms;

namespace Garviza
{
    /// <summary>
    /// The start of the program: a splash while the language directory and the units are set up,
    /// then the main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // No art ships: the splash gets a blank placeholder of its designer size.
            SplashForm splash = new SplashForm(new Bitmap(580, 256), "Garviza", Translator.Instance.translate("splashStarting", "Programm wird gestartet ..."));
            splash.Show();
            Application.DoEvents();

            init();
            MainForm main = new MainForm();

            splash.Close();
            Application.Run(main);
        }

        /// <summary>
        /// The start steps the main window needs: the language files in lang/ beside the exe and the
        /// units (factors from bar). The units are added only once, so a second call adds nothing.
        /// </summary>
        public static void init()
        {
            Translator.Instance.LanguageDirectoryPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "lang");

            UnitCalculator uc = UnitCalculator.Instance;
            if (uc.Units.Count == 0)
            {
                uc.addUnit(new Unit("bar", 1d));
                uc.addUnit(new Unit("mbar", 1000d));
                uc.addUnit(new Unit("Pa", 100000d));
                uc.addUnit(new Unit("hPa", 1000d));
                uc.addUnit(new Unit("kPa", 100d));
                uc.addUnit(new Unit("MPa", 0.1d));
                uc.addUnit(new Unit("psi", 14.5037738d));
                uc.addUnit(new Unit("atm", 0.986923267d));
                uc.addUnit(new Unit("mmHg", 750.061683d));
                uc.addUnit(new Unit("inHg", 29.5299831d));
                uc.addUnit(new Unit("mH2O", 10.1971621d));
                uc.addUnit(new Unit("inH2O", 401.463078d));
            }
        }
    }
}
