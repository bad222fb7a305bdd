/*
 * Lists the transmitters found on a line, shows and writes their variables, measures their
 * channels and opens, saves and exports measurements. Selecting transmitters sets shown (one
 * transmitter, or a TCollection of several), and showVars draws that into the detail label and the
 * variable list. Each write, address change or reachability check goes through onLine, which
 * opens, wakes and sets up the line around the action, closes it afterwards and reports any error.
 * startMeasure keeps the running measurement in measure, so that stopMeasure, which also runs when
 * the window closes, can end it. The file menu works on the live view's Config, which is either
 * the running measurement or one that was opened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Garviza.Communication;
using Garviza.Debug;
using Garviza.Device;
using Garviza.Measurement;
using Garviza.Measurement.Export;
using Garviza.Util;
using Garviza.Util.Forms;

namespace Garviza
{
    /// <summary>
    /// The main window: finds transmitters on a line, shows and writes their variables, measures
    /// their channels with a live view, and opens, saves and exports measurements.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The shared translator; setTexts reads every text from it again when the language
        /// changes.
        /// </summary>
        private Translator tr = Translator.Instance;
        private ToolStripMenuItem file_mi = new ToolStripMenuItem(), open_mi = new ToolStripMenuItem(), save_mi = new ToolStripMenuItem(),
            csv_mi = new ToolStripMenuItem(), excel_mi = new ToolStripMenuItem(), view_mi = new ToolStripMenuItem(),
            log_mi = new ToolStripMenuItem(), debug_mi = new ToolStripMenuItem(), debugFunctions_mi = new ToolStripMenuItem();
        /// <summary>
        /// DropDownList lets the user pick only from the listed units; the two combo boxes sit in
        /// the menu strip.
        /// </summary>
        private ToolStripComboBox unit_cb = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ToolStripComboBox lang_cb = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private Label line_lbl = new Label(), address_lbl = new Label(), interval_lbl = new Label();
        private Label detail_lbl = new Label { AutoSize = true, Dock = DockStyle.Top };
        private Button refresh_btn = new Button(), search_btn = new Button(), reread_btn = new Button(), online_btn = new Button(),
            newAddress_btn = new Button(), write_btn = new Button(), zero_btn = new Button { Enabled = false }, start_btn = new Button(), stop_btn = new Button();
        private ComboBox line_cb = new ComboBox { Width = 180 };
        /// <summary>
        /// A search address runs from 1 to 250 and starts at 250; a new address can be at most 249.
        /// </summary>
        private NumericUpDown address_nud = new NumericUpDown { Minimum = 1, Maximum = 250, Value = 250, Width = 60 };
        private NumericUpDown newAddress_nud = new NumericUpDown { Minimum = 1, Maximum = 249, Width = 60 };
        /// <summary>
        /// The measure interval in ms runs from 10 ms to 3600000 ms (one hour), in steps of 100,
        /// and starts at 1000 ms.
        /// </summary>
        private NumericUpDown interval_nud = new NumericUpDown { Minimum = 10, Maximum = 3600000, Value = 1000, Increment = 100, Width = 80 };
        /// <summary>
        /// Several transmitters can be selected: showSelected then shows a TCollection, and
        /// startMeasure measures all of them.
        /// </summary>
        private ListBox trans_lb = new ListBox { SelectionMode = SelectionMode.MultiExtended, Dock = DockStyle.Fill };
        /// <summary>
        /// Single selection lets writeVar and varSelected act on one row; HideSelection off keeps
        /// that row marked while value_tb has the focus.
        /// </summary>
        private ListView vars_lv = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Dock = DockStyle.Fill };
        private TextBox value_tb = new TextBox { Width = 200 };
        private CheckBox autoSave_cb = new CheckBox();
        private LiveView liveView = new LiveView { Dock = DockStyle.Fill };

        // What the details and the variables show: the selected transmitter, a TCollection of
        // several, or null.
        private Transmitter shown;
        // The running measurement, null when none runs.
        private MeasureConfig measure;

        /// <summary>
        /// The found transmitters (items are Transmitter).
        /// </summary>
        public ListBox TransmitterList => this.trans_lb;

        /// <summary>
        /// The variables of the shown transmitter: columns name, value, description; each item's
        /// Tag is its TVar.
        /// </summary>
        public ListView VariableList => this.vars_lv;

        /// <summary>
        /// The live view of the current measurement.
        /// </summary>
        public LiveView LiveView => this.liveView;

        /// <summary>
        /// Builds the window. The units must have been added before (Program.init).
        /// </summary>
        public MainForm()
        {
            this.Size = new Size(1100, 750);

            this.file_mi.DropDownItems.AddRange(new ToolStripItem[] { this.open_mi, this.save_mi, this.csv_mi, this.excel_mi });
            this.view_mi.DropDownItems.Add(this.log_mi);
            this.debug_mi.DropDownItems.Add(this.debugFunctions_mi);
            MenuStrip menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { this.file_mi, this.view_mi, this.debug_mi, this.unit_cb, this.lang_cb });

            // Three columns: name, value and description. Their headers are set in setTexts.
            this.vars_lv.Columns.AddRange(new ColumnHeader[] { new ColumnHeader { Width = 200 }, new ColumnHeader { Width = 150 }, new ColumnHeader { Width = 350 } });
            // Docking goes from the last added control to the first, so each Fill control is added
            // before the bars around it.
            SplitContainer main = new SplitContainer { Size = new Size(1000, 600), Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1, SplitterDistance = 340 };
            main.Panel1.Controls.Add(this.trans_lb);
            main.Panel1.Controls.Add(row(DockStyle.Bottom, this.reread_btn, this.online_btn, this.newAddress_nud, this.newAddress_btn));
            SplitContainer right = new SplitContainer { Size = new Size(700, 600), Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 380 };
            right.Panel1.Controls.Add(this.vars_lv);
            right.Panel1.Controls.Add(this.detail_lbl);
            right.Panel1.Controls.Add(row(DockStyle.Bottom, this.value_tb, this.write_btn, this.zero_btn));
            right.Panel2.Controls.Add(this.liveView);
            right.Panel2.Controls.Add(row(DockStyle.Top, this.interval_lbl, this.interval_nud, this.autoSave_cb, this.start_btn, this.stop_btn));
            main.Panel2.Controls.Add(right);
            // main is added before the top row and the menu, so it fills the space left under
            // them.
            this.Controls.Add(main);
            this.Controls.Add(row(DockStyle.Top, this.line_lbl, this.line_cb, this.refresh_btn, this.address_lbl, this.address_nud, this.search_btn));
            this.Controls.Add(menu);
            this.MainMenuStrip = menu;

            // These two registrations are undone in FormClosed, so the UnitCalculator singleton no
            // longer calls into a closed window.
            UnitCalculator.Instance.registerUnitCombo(this.unit_cb);
            UnitCalculator.Instance.UnitChanged += this.unitChanged;
            // Mono raises no TextChanged of a ToolStripComboBox on a selection, and registerUnitCombo
            // listens only to that.
            this.unit_cb.SelectedIndexChanged += (s, e) =>
            {
                if (this.unit_cb.SelectedItem != UnitCalculator.Instance.SelectedUnit)
                {
                    UnitCalculator.Instance.selectUnit((Unit)this.unit_cb.SelectedItem);
                }
            };
            // Deutsch always comes first, because the German texts are the defaults of every
            // translate call.
            this.lang_cb.Items.Add("Deutsch");
            this.lang_cb.Items.AddRange(this.tr.Languages.Keys.ToArray());
            // This selection is made before the SelectedIndexChanged handler is attached, so at
            // startup it neither writes SelectedLanguage back nor runs setTexts a second time.
            this.lang_cb.SelectedItem = this.tr.Languages.ContainsKey(this.tr.SelectedLanguage) ? this.tr.SelectedLanguage : "Deutsch";
            this.refreshLines();
            // setTexts ends in showVars, which empties the detail label and the variable list
            // while shown is still null.
            this.setTexts();

            this.lang_cb.SelectedIndexChanged += (s, e) => { this.tr.SelectedLanguage = (string)this.lang_cb.SelectedItem; this.setTexts(); };
            // filter("cc3;*.mes") gives "Dateien (*.cc3;*.mes)|*.cc3;*.mes". The opened
            // measurement only becomes the live view's Config for saving and export; it is not set
            // as measure and is not passed to DataVisualizer.
            this.open_mi.Click += (s, e) => this.fileAction(new OpenFileDialog(), this.filter("cc3;*.mes"), p => this.liveView.show(CcsMeasurePersistent.OpenMeasureConfig(p)));
            // Save writes to the path stored as SavePath, so the setting has to be set first.
            this.save_mi.Click += (s, e) => this.export(this.filter("cc3"), (mc, p) => { mc.Settings.Set("SavePath", p); new CcsMeasurePersistent(mc).Save(); });
            this.csv_mi.Click += (s, e) => this.export(this.filter("csv"), (mc, p) => ExportCsv.Export(p, mc));
            // The Excel export gets the decimal separator of the current culture, for example ","
            // under German settings.
            this.excel_mi.Click += (s, e) => this.export(this.filter("xlsx"), (mc, p) => ExportExcel.Export(p, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, mc));
            this.log_mi.Click += (s, e) => new LogForm().Show();
            this.debugFunctions_mi.Click += (s, e) => this.showDebug();
            this.refresh_btn.Click += (s, e) => this.refreshLines();
            this.search_btn.Click += (s, e) => this.search_Click();
            this.trans_lb.SelectedIndexChanged += (s, e) => this.showSelected();
            this.reread_btn.Click += (s, e) => this.reread();
            this.online_btn.Click += (s, e) => this.checkOnline();
            this.newAddress_btn.Click += (s, e) => this.newAddress();
            this.vars_lv.SelectedIndexChanged += (s, e) => this.varSelected();
            // The variable parses the text itself and throws InvalidValueException on bad input;
            // onLine shows that message.
            this.write_btn.Click += (s, e) => this.writeVar(v => v.write(this.value_tb.Text));
            // varSelected enables zero_btn only when the selected variable is an IFZero, and this
            // cast relies on that.
            this.zero_btn.Click += (s, e) => this.writeVar(v => ((IFZero)v).zero());
            this.start_btn.Click += (s, e) => this.startMeasure();
            this.stop_btn.Click += (s, e) => this.stopMeasure();
            // Ends a running measurement and unregisters from UnitCalculator.
            this.FormClosed += (s, e) =>
            {
                this.stopMeasure();
                UnitCalculator.Instance.UnitChanged -= this.unitChanged;
                UnitCalculator.Instance.removeUnitCombo(this.unit_cb);
            };
        }

        /// <summary>
        /// Sets every text of the window in the selected language (German defaults).
        /// </summary>
        public void setTexts()
        {
            // The second argument is the German text used when the selected language has no entry
            // for the key.
            this.Text = this.tr.translate("mainTitle", "Garviza");
            this.file_mi.Text = this.tr.translate("menuFile", "Datei");
            this.open_mi.Text = this.tr.translate("menuOpen", "Messung öffnen ...");
            this.save_mi.Text = this.tr.translate("menuSave", "Messung speichern ...");
            this.csv_mi.Text = this.tr.translate("menuCsv", "Export CSV ...");
            this.excel_mi.Text = this.tr.translate("menuExcel", "Export Excel ...");
            this.view_mi.Text = this.tr.translate("menuView", "Ansicht");
            this.log_mi.Text = this.tr.translate("menuLog", "Log");
            this.debug_mi.Text = this.tr.translate("menuDebug", "Debug");
            this.debugFunctions_mi.Text = this.tr.translate("menuDebugFunctions", "Debug-Funktionen");
            this.unit_cb.ToolTipText = this.tr.translate("unit", "Einheit");
            this.lang_cb.ToolTipText = this.tr.translate("language", "Sprache");
            this.line_lbl.Text = this.tr.translate("line", "Schnittstelle:");
            this.refresh_btn.Text = this.tr.translate("refreshLines", "Aktualisieren");
            this.address_lbl.Text = this.tr.translate("address", "Adresse:");
            this.search_btn.Text = this.tr.translate("search", "Suchen");
            this.reread_btn.Text = this.tr.translate("reread", "Neu lesen");
            this.online_btn.Text = this.tr.translate("checkOnline", "Erreichbar?");
            this.newAddress_btn.Text = this.tr.translate("newAddress", "Neue Adresse");
            this.vars_lv.Columns[0].Text = this.tr.translate("varName", "Name");
            this.vars_lv.Columns[1].Text = this.tr.translate("varValue", "Wert");
            this.vars_lv.Columns[2].Text = this.tr.translate("varDescription", "Beschreibung");
            this.write_btn.Text = this.tr.translate("write", "Schreiben");
            this.zero_btn.Text = this.tr.translate("zero", "Nullen");
            this.interval_lbl.Text = this.tr.translate("interval", "Intervall (ms):");
            this.autoSave_cb.Text = this.tr.translate("autoSave", "Automatisch speichern");
            this.start_btn.Text = this.tr.translate("start", "Start");
            this.stop_btn.Text = this.tr.translate("stop", "Stopp");
            this.liveView.setTexts();
            // The detail label also holds translated labels (pressure and temperature range), so
            // showVars rebuilds it along with the variable rows.
            this.showVars();
        }

        /// <summary>
        /// Finds the transmitter at the address on the line (a port name or "host:port") and adds
        /// it to the list, selected. Null when none answers.
        /// </summary>
        public Transmitter search(string line, byte address)
        {
            // Returns null when the line gives no protocol, for example an empty or unknown line
            // name.
            GarvizaProtocoll protocol = CommunicationManager.Instance.getKPProtocol(line);
            if (protocol == null)
            {
                return null;
            }
            // createTransmitter returns null when nothing answers at the address.
            Transmitter t = TransmitterFactory.Instance.createTransmitter(protocol, protocol.Com.getConfigCopy(), address);
            if (t != null)
            {
                // A transmitter found again on the same line is updated, not listed twice.
                Transmitter known = this.trans_lb.Items.Cast<Transmitter>().FirstOrDefault(k => k.ID == t.ID && k.GarvizaCom.Com == t.GarvizaCom.Com);
                if (known == null)
                {
                    this.trans_lb.Items.Add(t);
                }
                else
                {
                    known.update(t);
                    // The listed object is kept and returned, so the list and anything holding it
                    // go on using one instance.
                    t = known;
                }
                // ClearSelected comes first because, with MultiExtended, setting SelectedItem only
                // adds to the selection. The selection change then runs showSelected.
                this.trans_lb.ClearSelected();
                this.trans_lb.SelectedItem = t;
            }
            return t;
        }

        /// <summary>
        /// Measures all channels of the selected transmitters at the interval, shown in the live
        /// view; with auto-save on, the values go to a chosen .cc3 file. Null if nothing started.
        /// </summary>
        public MeasureConfig startMeasure()
        {
            List<Transmitter> sel = this.selected();
            if (sel.Count == 0)
            {
                this.say(this.tr.translate("noSelection", "Kein Transmitter ausgewählt."));
                return null;
            }
            // Only one measurement runs at a time; the previous one is stopped even if this start
            // is cancelled further down.
            this.stopMeasure();
            MeasureConfig mc = new MeasureConfig();
            // Takes the channels of every selected transmitter, in list order.
            foreach (Channel c in sel.SelectMany(t => t.Channels.Values))
            {
                mc.addChannel(c);
            }
            // number() takes in any text typed in the box, so typing 250 over the preset 1000
            // gives an interval of 250 ms.
            mc.MeasureInterval = TimeSpan.FromMilliseconds((double)number(this.interval_nud));
            // When auto-save is on and the dialog is cancelled or registering the saver fails, the
            // method returns null before anything is shown or started. On success, DataPersistent
            // gets a saver for the chosen path.
            if (this.autoSave_cb.Checked && !this.fileAction(new SaveFileDialog(), this.filter("cc3"), path =>
                {
                    mc.Settings.Set("SavePath", path);
                    mc.Settings.Set("EnableSaving", true);
                    DataPersistent.Instance.addSaver(mc, new CcsMeasurePersistent(mc));
                }))
            {
                return null;
            }
            // The view shows mc and is registered with DataVisualizer before mc.startMeasure runs;
            // measure is set only once the start has returned.
            this.liveView.show(mc);
            DataVisualizer.Instance.addUpdater(mc, this.liveView);
            mc.startMeasure();
            this.measure = mc;
            return mc;
        }

        /// <summary>
        /// Stops the running measurement, if any.
        /// </summary>
        public void stopMeasure()
        {
            if (this.measure != null)
            {
                this.measure.stopMeasure();
                // Clearing measure makes a second call do nothing, as when the window closes after
                // a stop.
                this.measure = null;
            }
        }

        /// <summary>
        /// Builds one auto-sized bar of controls docked to the given side.
        /// </summary>
        private static FlowLayoutPanel row(DockStyle dock, params Control[] controls)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.Dock = dock;
            foreach (Control c in controls)
            {
                c.Anchor = AnchorStyles.Left;
                // Buttons, labels and check boxes grow with their text, which changes with the
                // language; other controls keep their set width, such as 180 for line_cb.
                c.AutoSize = c is Button || c is Label || c is CheckBox;
                panel.Controls.Add(c);
            }
            return panel;
        }

        /// <summary>
        /// The value of a NumericUpDown with typed text taken in: Mono does not always take it in
        /// before Value is read.
        /// </summary>
        private static decimal number(NumericUpDown n)
        {
            decimal v;
            // Text outside the range, for example "300" in address_nud (1 to 250), is ignored, and
            // the last Value is returned. Parsing uses the current culture.
            if (decimal.TryParse(n.Text, out v) && v >= n.Minimum && v <= n.Maximum)
            {
                n.Value = v;
            }
            return n.Value;
        }

        /// <summary>
        /// The message box takes the window title as its caption.
        /// </summary>
        private void say(string text) => MessageBox.Show(this, text, this.Text);

        private string filter(string extensions) => this.tr.translate("files", "Dateien") + " (*." + extensions + ")|*." + extensions;

        private void refreshLines()
        {
            CommunicationManager cm = CommunicationManager.Instance;
            cm.updateComports();
            // Keeps what the user typed; only an empty line box gets the first entry.
            string text = this.line_cb.Text;
            this.line_cb.Items.Clear();
            // The serial ports, then the lines already used (a TCP line stays listed once used).
            this.line_cb.Items.AddRange(cm.Comports.Keys.Concat(cm.GarvizaProtocolls.Where(kp => kp.Value != null).Select(kp => kp.Key)).Distinct().ToArray());
            this.line_cb.Text = text == "" && this.line_cb.Items.Count > 0 ? (string)this.line_cb.Items[0] : text;
        }

        private void search_Click()
        {
            // The search runs on the UI thread and blocks it, so the wait cursor shows for that
            // time.
            this.Cursor = Cursors.WaitCursor;
            Transmitter t = this.search(this.line_cb.Text, (byte)number(this.address_nud));
            this.Cursor = Cursors.Default;
            // Lists the line again, so a TCP line used for the first time now appears.
            this.refreshLines();
            if (t == null)
            {
                this.say(this.tr.translate("notFound", "Kein Transmitter gefunden:") + " " + this.line_cb.Text + " / " + this.address_nud.Value);
            }
        }

        private List<Transmitter> selected() => this.trans_lb.SelectedItems.Cast<Transmitter>().ToList();

        /// <summary>
        /// The one selected transmitter; null (said to the user) unless exactly one is selected.
        /// </summary>
        private Transmitter one()
        {
            List<Transmitter> sel = this.selected();
            if (sel.Count != 1)
            {
                this.say(this.tr.translate("selectOne", "Bitte genau einen Transmitter auswählen."));
            }
            // With zero or several transmitters selected, the user is told and null is returned.
            return sel.Count == 1 ? sel[0] : null;
        }

        private void showSelected()
        {
            List<Transmitter> sel = this.selected();
            TCollection coll = new TCollection();
            sel.ForEach(coll.addTransmitter);
            // The collection is used only with two or more selected transmitters; with one, the
            // transmitter itself is shown, and with none, null.
            this.shown = sel.Count > 1 ? coll : sel.FirstOrDefault();
            this.showVars();
        }

        private void showVars()
        {
            Transmitter t = this.shown;
            // The name of the selected variable is kept, so the same row can be selected again
            // after the list is rebuilt.
            string selName = this.vars_lv.SelectedItems.Count == 1 ? this.vars_lv.SelectedItems[0].Text : null;
            // Carriage returns become " | ", so the detail text does not break into extra lines.
            this.detail_lbl.Text = t == null ? "" : t.getTypeDetail() + "\n" + t.getDetail().Replace("\r", " | ") + "\n" + t.getPortInfo()
                + "\n" + this.tr.translate("pressureRange", "Druckbereich:") + " " + t.getPressureRange()
                + "\n" + this.tr.translate("tempRange", "Temperaturbereich:") + " " + t.getTempRange();
            this.vars_lv.BeginUpdate();
            this.vars_lv.Items.Clear();
            if (t != null)
            {
                foreach (KeyValuePair<string, TVar> kp in t.Vars)
                {
                    this.addVar(kp.Key, kp.Value);
                }
                // Channel variables follow the transmitter's own variables, named with the channel
                // as a prefix: channel K1 with variable Offset is listed as K1.Offset.
                foreach (Channel c in t.Channels.Values)
                {
                    foreach (KeyValuePair<string, TVar> kp in c.Vars)
                    {
                        this.addVar(c.Name + "." + kp.Key, kp.Value);
                    }
                }
            }
            foreach (ListViewItem item in this.vars_lv.Items)
            {
                item.Selected = item.Text == selName;
            }
            this.vars_lv.EndUpdate();
            if (this.vars_lv.SelectedItems.Count == 1)
            {
                this.vars_lv.SelectedItems[0].EnsureVisible();
            }
            // Sets the zero button and the text box from the selection that was restored.
            this.varSelected();
        }

        private void addVar(string name, TVar v)
        {
            string value;
            try
            {
                // ToString can fail, and then the row shows the message in brackets instead of the
                // whole list failing.
                value = v.ToString();
            }
            catch (Exception ex)
            {
                value = "(" + ex.Message + ")";
            }
            ListViewItem item = new ListViewItem(new string[] { name, value, v.Description ?? "" });
            // writeVar and varSelected find the variable again through the Tag.
            item.Tag = v;
            this.vars_lv.Items.Add(item);
        }

        private TVar selectedVar() => this.vars_lv.SelectedItems.Count == 1 ? (TVar)this.vars_lv.SelectedItems[0].Tag : null;

        private void varSelected()
        {
            TVar v = this.selectedVar();
            // The zero button is enabled only for variables that can be zeroed; with nothing
            // selected it is disabled.
            this.zero_btn.Enabled = v is IFZero;
            if (v != null)
            {
                // Fills the edit box with the value as shown in the list, ready to be changed and
                // written.
                this.value_tb.Text = this.vars_lv.SelectedItems[0].SubItems[1].Text;
            }
        }

        /// <summary>
        /// Runs a bus action for a transmitter with the line opened, woken and set up for it, as
        /// TVarCollection does; t null runs the action alone (a collection does this per member,
        /// file actions need no line). Errors are shown. True if the action ran through.
        /// </summary>
        private bool onLine(Transmitter t, Action action)
        {
            try
            {
                if (t != null)
                {
                    // The line is opened with this window as its owner and closed in finally with
                    // the same owner, whether the action succeeded or threw.
                    t.GarvizaCom.Com.open(this);
                    t.GarvizaCom.wakeUp();
                    t.configCom();
                }
                action();
                return true;
            }
            catch (Exception ex)
            {
                // The two value exceptions carry a message written for the user; any other error
                // is shown with its type name in front.
                this.say(ex is ValueNotWritableException || ex is InvalidValueException ? ex.Message : ex.GetType().Name + ": " + ex.Message);
                return false;
            }
            finally
            {
                if (t != null)
                {
                    t.GarvizaCom.Com.close(this);
                }
            }
        }

        private void writeVar(Action<TVar> action)
        {
            TVar v = this.selectedVar();
            if (v != null)
            {
                // A TVarCollection sets up the line for each member itself, so no transmitter is
                // passed; otherwise the variable's device is used as the Transmitter.
                this.onLine(v is TVarCollection ? null : (Transmitter)v.Device, () => action(v));
                // Runs after a failed write too, so the list shows whatever values the variables
                // now hold.
                this.showVars();
            }
        }

        private void reread()
        {
            foreach (Transmitter t in this.selected())
            {
                // Reads the transmitter again as a new object and copies it into the listed one,
                // which keeps its place in the list and its selection.
                Transmitter n = TransmitterFactory.Instance.createTransmitter(t.GarvizaCom, t.GarvizaCom.Com.getConfigCopy(), t.Address);
                if (n == null)
                {
                    this.say(this.tr.translate("notFound", "Kein Transmitter gefunden:") + " " + t.Name);
                }
                else
                {
                    t.update(n);
                }
            }
            this.showSelected();
        }

        private void checkOnline()
        {
            string text = "";
            foreach (Transmitter t in this.selected())
            {
                bool online = false;
                // If onLine fails, online stays false and the transmitter is reported as not
                // reachable, after the error message.
                this.onLine(t, () => online = TransmitterFactory.Instance.isOnline(t, true));
                t.Online = online;
                text += t.Name + ": " + (online ? this.tr.translate("reachable", "erreichbar") : this.tr.translate("notReachable", "nicht erreichbar")) + "\n";
            }
            this.showSelected();
            this.say(text);
        }

        private void newAddress()
        {
            Transmitter t = this.one();
            // The new address can be 1 to 249 and fits in a byte.
            byte address = (byte)number(this.newAddress_nud);
            // The list is redrawn only when a single transmitter was selected and setNewAddress
            // ran through.
            if (t != null && this.onLine(t, () => t.setNewAddress(address)))
            {
                this.showSelected();
            }
        }

        private void showDebug()
        {
            Transmitter t = this.one();
            if (t != null)
            {
                DebugForm form = new DebugForm(new DebugClassFunctions(t.GarvizaCom));
                // The window's calls need the line: it is opened for the window, set up for the
                // transmitter, and stays open until the window closes.
                if (this.onLine(t, () => t.GarvizaCom.Com.open(form)))
                {
                    form.FormClosed += (s, e) => t.GarvizaCom.Com.close(form);
                }
                form.Show(this);
            }
        }

        private void unitChanged(Unit u)
        {
            // Pressure values in the live view and in the variable list are shown in the selected
            // unit, so both are redrawn.
            this.liveView.update();
            this.showVars();
        }

        /// <summary>
        /// Runs the action on a path chosen in the dialog; true if one was chosen and the action
        /// ran through.
        /// </summary>
        private bool fileAction(FileDialog dialog, string filter, Action<string> action)
        {
            dialog.Filter = filter;
            // onLine with no transmitter opens no line: it only catches an error from the action
            // and shows it. A cancelled dialog returns false without running the action.
            return dialog.ShowDialog(this) == DialogResult.OK && this.onLine(null, () => action(dialog.FileName));
        }

        private void export(string filter, Action<MeasureConfig, string> action)
        {
            // Works on the running measurement or on one opened from the file menu, whichever the
            // live view shows.
            MeasureConfig mc = this.liveView.Config;
            if (mc == null)
            {
                this.say(this.tr.translate("noMeasure", "Keine Messung vorhanden."));
                return;
            }
            this.fileAction(new SaveFileDialog(), filter, p => action(mc, p));
        }
    }
}
