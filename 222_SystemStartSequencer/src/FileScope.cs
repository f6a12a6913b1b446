namespace SystemStartSequencer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A splash screen that appears on one display while the plugins are being loaded.
    /// </summary>
    public class FileScope : Form
    {
        private System.ComponentModel.IContainer m_Components;
        private System.Windows.Forms.ProgressBar m_ProgressBar;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileScope"/> class.
        /// </summary>
        public FileScope(Rectangle bounds)
        {
            InitializeComponent();
            // An exact 480x800 display gets its own image. Otherwise a ratio within 0.1 of 16:9
            // (1.778) gets the HD image: 1920x1080 gives 1.778 and 1366x768 gives 1.779. 1280x1024
            // gives 1.25 and falls to SD.
            if (bounds.Width == 480 && bounds.Height == 800)
            {
                BackgroundImage = DatabaseDesigner.PRIRORALogo_480x800;
            }
            else if (Math.Abs((double)bounds.Width / bounds.Height - 16.0 / 9.0) < 0.1)
            {
                BackgroundImage = DatabaseDesigner.PRIRORALogo_HD1;
            }
            else
            {
                BackgroundImage = DatabaseDesigner.PRIRORALogo_SD1;
            }

            // The bounds are applied after InitializeComponent so they replace the designer's
            // 284x262 size. The Manual start position keeps them.
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;

            if (ProcessUtil.ReplaceResource)
            {
                // Need to force it on top of others
                TopMost = true;
            }
        }

        /// <summary>
        /// Sets the progress of the progress bar on the splash screen.
        /// </summary>
        /// <param name="progress">The progress percent to set to.</param>
        public void SelectPartition(int progress)
        {
            // ProgressBar.Value throws outside 0..100. UpdateProgress never passes 100 or more,
            // but a negative value would still throw.
            m_ProgressBar.Value = progress;
        }

        /// <summary>
        /// Disposed of managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (m_Components != null))
            {
                m_Components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_ProgressBar = new System.Windows.Forms.ProgressBar();
            SuspendLayout();
            m_ProgressBar.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            m_ProgressBar.BackColor = Color.Black;
            m_ProgressBar.ForeColor = Color.Silver;
            m_ProgressBar.Location = new System.Drawing.Point(24, 203);
            m_ProgressBar.Name = "m_ProgressBar";
            m_ProgressBar.Size = new System.Drawing.Size(240, 23);
            m_ProgressBar.TabIndex = 2;

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new System.Drawing.Size(284, 262);
            Controls.Add(m_ProgressBar);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SplashScreen";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
        }
    }
}
