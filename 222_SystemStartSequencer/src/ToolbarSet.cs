namespace SystemStartSequencer
{
	using System;
    using System.Drawing;
    using System.Windows.Forms;
    using PRIRORA.UtilsLib;

    /// <summary>Splash screen form showing the logo and a progress bar.</summary>
	public class ToolbarSet : Form
    {
        /// <summary>List of components where a designer can host.</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>Custom progress bar.</summary>
        private ProgressBar progressBar = null;

        /// <summary>Initializes a new instance of the <see cref="ToolbarSet"/> class.</summary>
        /// <param name="bounds">Display bounds in pixels.</param>
        public ToolbarSet(Rectangle bounds)
        {
            this.InitializeComponent();

            // The exact 480x800 portrait size is tested first; its ratio of 0.6 would otherwise
            // fall to the SD logo.
            if (bounds.Width == 480 && bounds.Height == 800)
            {
                this.BackgroundImage = ServerEditor.PRIRORALogo_480x800;
            }
            else if (Math.Abs((double)bounds.Width / (double)bounds.Height - 16.0 / 9.0) < 0.1)
            {
                // Reached when width/height is within 0.1 of 16:9 (about 1.778). 1920x1080 and
                // 1366x768 match, 1280x1024 (1.25) does not. A zero height gives infinity or NaN
                // and falls to SD.
                this.BackgroundImage = ServerEditor.PRIRORALogo_HD1;
            }
            else
            {
                this.BackgroundImage = ServerEditor.PRIRORALogo_SD1;
            }

            // StartPosition is Manual, so these bounds are used as set. They override the
            // designer's 284x262 size, and the anchored progress bar stretches with the form.
            this.Left = bounds.Left;
            this.Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;

            if (ProcessUtil.CloseNetwork)
            {
                this.TopMost = true;
            }
        }

        /// <summary>Update progress bar value.</summary>
        /// <param name="value">New value to set <see cref="ToolbarSet.progressBar"/>.</param>
        public void FormatAction(int value)
        {
            // Outside Minimum..Maximum (0 to 100 unless changed) this throws
            // ArgumentOutOfRangeException. It must run on the thread that created the form.
            this.progressBar.Value = value;
        }

        /// <summary>Free up memory.</summary>
        /// <param name="disposing">True to free up memory immediately.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>Initialize UI component instances.</summary>
        private void InitializeComponent()
        {
            this.progressBar = new ProgressBar();
            this.SuspendLayout();

            // m_ProgressBar
            this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.BackColor = Color.Black;
            this.progressBar.ForeColor = Color.Silver;
            this.progressBar.Location = new Point(24, 203);
            this.progressBar.Name = "m_ProgressBar";
            this.progressBar.Size = new Size(240, 23);
            this.progressBar.TabIndex = 2;

            // SplashScreen
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(284, 262);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(performLayout: false);
        }
    }
}
