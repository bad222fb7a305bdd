/*
 * Shows a borderless, centered splash window whose background is the given bitmap and whose size
 * matches it, with two labels for a title and subtitle placed over the image. Most constructors go
 * through init, which builds the controls, blanks both labels, gives them transparent backgrounds
 * and optionally makes one image color transparent. The two Color constructors call
 * InitializeComponent directly instead, so their labels keep the designer text and background
 * colors unless a title and subtitle are passed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garviza.Util.Forms
{
    /// <summary>
    /// Simple Splashskreen to show at start 
    /// </summary>
    public class SplashForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label title_label;
        private Label subtitle_label;

        /// <summary>
        /// Expose the labels so callers can change their text or visibility after construction.
        /// </summary>
        public Label TitleLabel { get { return title_label; } }
        public Label SubtitleLabel { get { return subtitle_label; } }

        public SplashForm( Bitmap image )
        {
            init( image, false, 0, 0 );
        }

        /// <summary>
        /// init runs first because it blanks both labels; setting the text afterwards keeps the
        /// given strings.
        /// </summary>
        public SplashForm( Bitmap image, String title, String subtitle )
        {
            init( image, false, 0, 0 );
            title_label.Text = title;
            subtitle_label.Text = subtitle;
        }
        
        /// <summary>
        /// When makeTransparent is true, the color of the pixel at (1, 1) is made transparent
        /// throughout the image; when false the coordinates are ignored.
        /// </summary>
        public SplashForm( Bitmap image, bool makeTransparent )
        {
            init( image, makeTransparent, 1, 1 );
        }

        public SplashForm( Bitmap image, Color transparentColor )
        {
            this.InitializeComponent();
            image.MakeTransparent( transparentColor );
            this.BackgroundImage = image;
            this.Width = image.Width;
            this.Height = image.Height;
        }

        public SplashForm( Bitmap image, Color transparentColor, String title, String subtitle )
        {
            this.InitializeComponent();
            image.MakeTransparent( transparentColor );
            this.BackgroundImage = image;
            this.Width = image.Width;
            this.Height = image.Height;
            title_label.Text = title;
            subtitle_label.Text = subtitle;
        }

        /// <summary>
        /// Same as above, but the color is read from the pixel at the given coordinates, which must
        /// lie inside the bitmap for GetPixel to succeed.
        /// </summary>
        public SplashForm( Bitmap image, int transparentX, int transparentY )
        {
            init( image, true, transparentX, transparentY );
        }

        private void init(Bitmap image, bool makeTransparent, int transparentX, int transparentY)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            title_label.Text = "";
            subtitle_label.Text = "";

            title_label.BackColor = Color.Transparent;
            subtitle_label.BackColor = Color.Transparent;

            if( makeTransparent )
            {
                image.MakeTransparent( image.GetPixel( transparentX, transparentY ) );
            }
            
            this.BackgroundImage = image;
            this.Width = image.Width;
            this.Height = image.Height;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.title_label = new System.Windows.Forms.Label();
            this.subtitle_label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // title_label
            // 
            this.title_label.AutoSize = true;
            this.title_label.BackColor = System.Drawing.Color.White;
            this.title_label.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.title_label.Location = new System.Drawing.Point(56, 162);
            this.title_label.Name = "title_label";
            this.title_label.Size = new System.Drawing.Size(76, 20);
            this.title_label.TabIndex = 0;
            this.title_label.Text = "title_label";
            this.title_label.Visible = false;
            // 
            // subtitle_label
            // 
            this.subtitle_label.AutoSize = true;
            this.subtitle_label.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subtitle_label.Location = new System.Drawing.Point(56, 188);
            this.subtitle_label.Name = "subtitle_label";
            this.subtitle_label.Size = new System.Drawing.Size(102, 20);
            this.subtitle_label.TabIndex = 1;
            this.subtitle_label.Text = "subtitle_label";
            // 
            // SplashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(580, 256);
            this.Controls.Add(this.subtitle_label);
            this.Controls.Add(this.title_label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Splash";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }
}
