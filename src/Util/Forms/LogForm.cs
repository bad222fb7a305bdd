using System.Windows.Forms;
using System.Drawing;

namespace Garviza.Util.Forms
{
    /// <summary>
    /// Form to show the logged messages.
    /// </summary>
    public class LogForm : Form
    {
        LogEntries log;
        private System.ComponentModel.IContainer components = null;
        private TextBox logfile_tb;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogForm"/> class.
        /// </summary>
        public LogForm()
        {
            InitializeComponent();
            
            // Entries logged before the form opened are shown first, and only then is the handler
            // attached for new ones.
            this.log = LogEntries.Instance;

            // add alls already added messages
            foreach(Logentry logentry in this.log.Logs)
            {
                this.add(logentry);
            }
            // register to add messages
            log.LogAdded += this.add;
        }

        /// <summary>
        /// Adds the specified log objects text to the textbox.
        /// </summary>
        /// <param name="lg">The logentry that should be added to the textbox.</param>
        private void add(Logentry lg)
        {
            // LogAdded can arrive on a thread other than the UI thread. Invoke reruns add on the
            // UI thread and blocks until it has run.
            if (this.logfile_tb.InvokeRequired)
            {
                this.logfile_tb.Invoke(new LogDelegate(this.add), new object[] { lg });
                return;
            }
            logfile_tb.Text += (lg.Time.ToString() + "\t" + lg.Level.ToString() + "\t" + lg.Message + "\r\n");
            // Moving the caret to the end and scrolling keeps the newest line in view.
            logfile_tb.SelectionStart = logfile_tb.Text.Length;
            logfile_tb.ScrollToCaret();
        }

        private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The LogEntries singleton outlives this form. Without detaching, it would keep
            // calling add on a closed form and keep the form reachable.
            log.LogAdded -= this.add;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.logfile_tb = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // logfile_tb
            // 
            this.logfile_tb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.logfile_tb.Location = new System.Drawing.Point(12, 12);
            this.logfile_tb.Multiline = true;
            this.logfile_tb.Name = "logfile_tb";
            this.logfile_tb.ReadOnly = true;
            this.logfile_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logfile_tb.Size = new System.Drawing.Size(516, 250);
            this.logfile_tb.TabIndex = 0;
            // 
            // LogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(540, 274);
            this.Controls.Add(this.logfile_tb);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "LogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Logfile";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
