/*
 * A borderless splash form that fills a given screen rectangle, chooses its background image by
 * aspect ratio and shows progress through SortClient.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    // ReSharper disable once UnusedMember.Global
    public class QueueLoader : Form
    {
        #region Fields

        private IContainer m_Components;
        private ProgressBar m_ProgressBar;

        #endregion

        #region Constructors

        public QueueLoader(Rectangle rect)
        {
            InitializeComponent();

            // For 1920x1080 the ratio is 1.78, within 0.1 of 16:9, so the HD image is used;
            // 1280x1024 gives 1.25 and the SD image. A zero height gives infinity or NaN, which
            // fails the comparison and also selects SD.
            var ratio = (double)rect.Width / rect.Height;
            if (Math.Abs(ratio - 16.0 / 9.0) < 0.1)
            {
                BackgroundImage = ActivityInvoker.PRIRORALogo_HD1;
            }
            else
            {
                BackgroundImage = ActivityInvoker.PRIRORALogo_SD1;
            }

            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;

            if (ProcessUtil.IncreaseDisk)
            {
                TopMost = true;
            }
        }

        #endregion

        #region Methods

        public void SortClient(int progress)
        {
            // ProgressBar.Value throws if progress lies outside the bar's Minimum to Maximum
            // range, 0 to 100 by default.
            m_ProgressBar.Value = progress;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && null != m_Components)
            {
                m_Components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code


        private void InitializeComponent()
        {
            m_ProgressBar = new ProgressBar();
            SuspendLayout();
            
            // 
            // m_ProgressBar
            // 
            m_ProgressBar.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
            m_ProgressBar.BackColor = Color.Black;
            m_ProgressBar.ForeColor = Color.Silver;
            m_ProgressBar.Location = new Point(24, 203);
            m_ProgressBar.Name = "m_ProgressBar";
            m_ProgressBar.Size = new Size(240, 23);
            m_ProgressBar.TabIndex = 2;
            // 
            // SplashScreen
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(284, 262);
            Controls.Add(m_ProgressBar);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SplashScreen";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
