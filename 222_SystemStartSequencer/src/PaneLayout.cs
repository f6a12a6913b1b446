namespace SystemStartSequencer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Defines a mechanism to display a  <see cref="ProgressBar"/> overlayed on a image (development studio logo).
    /// </summary>
    public class PaneLayout : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private ProgressBar m_ProgressBar;

        /// <summary>
        /// Initializes a new instance of the <see cref="PaneLayout"/> class.
        /// </summary>
        /// <param name="bounds">Window placement and size in desktop coordinates.</param>
        public PaneLayout(Rectangle bounds)
        {
            this.InitializeComponent();

            // Picks the logo by aspect ratio, e.g. 1920/1080 = 1.78 is within 0.1 of 16/9 and gets
            // the HD image, 1024/768 = 1.33 gets SD. A zero height gives Infinity or NaN, which
            // fails the test and falls to SD.
            var aspect = (double)bounds.Width / (double)bounds.Height;
            if (Math.Abs(aspect - (16.0 / 9.0)) < 0.1)
            {
                this.BackgroundImage = BookmarkLayout.PRIRORALogo_HD1;
            }
            else
            {
                this.BackgroundImage = BookmarkLayout.PRIRORALogo_SD1;
            }
            // Honoured because StartPosition is Manual; the progress bar is anchored left, right
            // and bottom, so it stretches with the new width.
            this.Left = bounds.Left;
            this.Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;

            if (ProcessUtil.CheckContext)
            {
                base.TopMost = true;
            }
        }

        /// <summary>
        /// Sets the value shown by the progress bar.
        /// </summary>
        /// <param name="progressPerCent">The progress per cent.</param>
        public void PublishAssembly(Int32 progressPerCent)
        {
            // ProgressBar throws ArgumentOutOfRangeException outside its 0..100 range, and the
            // call must run on the thread that owns the form.
            this.m_ProgressBar.Value = progressPerCent;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///   <b>true</b> if managed resources should be disposed; otherwise, <b>false</b>.
        /// </param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_ProgressBar = new ProgressBar();
            this.SuspendLayout();
            //
            // m_ProgressBar
            //
            this.m_ProgressBar.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.m_ProgressBar.BackColor = System.Drawing.Color.Black;
            this.m_ProgressBar.ForeColor = System.Drawing.Color.Silver;
            this.m_ProgressBar.Location = new System.Drawing.Point(24, 203);
            this.m_ProgressBar.Name = "m_ProgressBar";
            this.m_ProgressBar.Size = new System.Drawing.Size(240, 23);
            this.m_ProgressBar.TabIndex = 2;
            //
            // SplashScreen
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.m_ProgressBar);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }
    }

}
