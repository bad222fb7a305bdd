using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garviza.Device;
using Garviza.Measurement;
using Garviza.Util;

namespace Garviza
{
    /// <summary>
    /// The live view of a measurement: per connection its transmitter, its name, its last value
    /// (pressure channels in the selected unit) and its count of values. DataVisualizer calls it
    /// from its own thread; the list is redrawn on the UI thread.
    /// </summary>
    public class LiveView : ListView, IGraphicUpdater
    {
        private MeasureConfig config;

        /// <summary>
        /// The measurement shown, null before the first one.
        /// </summary>
        public MeasureConfig Config => this.config;

        /// <summary>
        /// The view is updated whatever the count of values.
        /// </summary>
        public long AutoupdateUnitl => long.MaxValue;

        /// <summary>
        /// Off: refresh would only redraw what update already draws. Set by DataVisualizer, as are
        /// LastRefresh and RefreshTime.
        /// </summary>
        public bool Autorefresh { get; set; }

        /// <inheritdoc/>
        public DateTime LastRefresh { get; set; }

        /// <inheritdoc/>
        public TimeSpan RefreshTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveView"/> class with its four columns.
        /// </summary>
        public LiveView()
        {
            this.View = View.Details;
            this.FullRowSelect = true;
            this.Columns.AddRange(new ColumnHeader[] { new ColumnHeader { Width = 200 }, new ColumnHeader { Width = 100 }, new ColumnHeader { Width = 150 }, new ColumnHeader { Width = 100 } });
            this.setTexts();
        }

        /// <summary>
        /// Sets the column headers in the selected language.
        /// </summary>
        public void setTexts()
        {
            Translator tr = Translator.Instance;
            this.Columns[0].Text = tr.translate("liveTransmitter", "Transmitter");
            this.Columns[1].Text = tr.translate("liveChannel", "Kanal");
            this.Columns[2].Text = tr.translate("liveValue", "Letzter Wert");
            this.Columns[3].Text = tr.translate("liveCount", "Anzahl");
        }

        /// <summary>
        /// Shows the given measurement (null empties the view).
        /// </summary>
        public void show(MeasureConfig mc)
        {
            this.config = mc;
            this.update();
        }

        /// <summary>
        /// Redraws the view, on the UI thread when called from another one.
        /// </summary>
        public void update()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(this.redraw));
            }
            else
            {
                this.redraw();
            }
        }

        /// <summary>
        /// Same as update: the values are all in the measurement already.
        /// </summary>
        public void refresh()
        {
            this.update();
        }

        /// <summary>
        /// Empties the view.
        /// </summary>
        public void clear()
        {
            this.show(null);
        }

        private void redraw()
        {
            MeasureConfig mc = this.config;
            List<IConnection> conns = mc == null ? new List<IConnection>() : mc.Connections;
            UnitCalculator uc = UnitCalculator.Instance;
            this.BeginUpdate();
            while (this.Items.Count > conns.Count)
            {
                this.Items.RemoveAt(this.Items.Count - 1);
            }
            for (int i = 0; i < conns.Count; i++)
            {
                IConnection c = conns[i];
                List<MeasureData> data = mc.Data[c];
                MeasureData last;
                int count;
                lock (data)
                {
                    // A stop leaves a NaN as a gap mark; the last real value is shown.
                    count = data.Count;
                    last = data.FindLast(d => !double.IsNaN(d.Value));
                }
                Channel ch = c as Channel;
                string format = ch != null ? ch.getFormat() : "F3";
                bool pressure = ch != null && ch.Trans != null && ch.Trans.isPUnit(ch);
                string value = last == null ? "" : pressure ? uc.barToValue(last.Value).ToString(format) + " " + uc.SelectedUnit.Name
                    : last.Value.ToString(format) + " " + c.Unit;
                string[] texts = new string[] { c.MeasureDevice == null ? "" : c.MeasureDevice.Name, c.Name, value, count.ToString() };
                // Rows are rewritten in place, so the selection and the scroll position stay.
                if (i == this.Items.Count)
                {
                    this.Items.Add(new ListViewItem(texts));
                }
                for (int j = 0; j < texts.Length; j++)
                {
                    this.Items[i].SubItems[j].Text = texts[j];
                }
            }
            this.EndUpdate();
        }
    }
}
