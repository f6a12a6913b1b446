/*
 * Shows a borderless splash window with a logo background and a progress bar, placed over a
 * rectangle the caller supplies. The constructor builds the controls through CopyAddin first, then
 * picks the logo by aspect ratio and applies the bounds, so the bounds override the 284x262
 * designer client size. The owning form calls DisposeWindow to move the bar and disposes the
 * window to remove it.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PRIRORA.UtilsLib;

#endregion // Using Directives

namespace SystemStartSequencer
{
    public class QueueEditor : Form
    {
        #region Instance Fields

        private IContainer components;
        private ProgressBar m_ProgressBar;

        #endregion // Instance Fields

        #region Construction

        public QueueEditor(Rectangle bounds)
        {
            CopyAddin();

            // Load the logo images (which may have already been loaded on the Main thread, of course)
            double ratio = (double)bounds.Width / (double)bounds.Height;
            // The 0.1 tolerance picks the HD logo only for rectangles close to 16:9. 800x450 gives
            // 1.778, a difference of about 0, so HD. 1920x1200 gives 1.6, a difference of 0.178,
            // so SD. 1280x1024 gives 1.25, also SD.
            if (Math.Abs(ratio - (16.0 / 9.0)) < 0.1)
            {
                BackgroundImage = PageSet.PRIRORALogo_HD1;
            }
            else
            {
                BackgroundImage = PageSet.PRIRORALogo_SD1;
            }

            // StartPosition is Manual in CopyAddin, so these assignments decide where the window
            // appears instead of a position chosen by Windows.
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;

            if (ProcessUtil.ListNetwork) TopMost = true;
        }

        #endregion Construction

        #region Public methods

        public void DisposeWindow(int progress)
        {
            // The bar keeps the default ProgressBar range of 0 to 100, so a value outside that
            // range throws ArgumentOutOfRangeException.
            m_ProgressBar.Value = progress;
        }

        #endregion // Public methods

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion // Protected methods

        #region Private methods

        private void CopyAddin()
        {
            m_ProgressBar = new System.Windows.Forms.ProgressBar();
            SuspendLayout();

            // 
            // m_ProgressBar
            // 
            m_ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            m_ProgressBar.BackColor = System.Drawing.Color.Black;
            m_ProgressBar.ForeColor = System.Drawing.Color.Silver;
            // The bar is anchored bottom, left and right, so it stretches with the form's width
            // and keeps its gap to the bottom edge when the constructor replaces this designer
            // size.
            m_ProgressBar.Location = new System.Drawing.Point(24, 203);
            m_ProgressBar.Name = "m_ProgressBar";
            m_ProgressBar.Size = new System.Drawing.Size(240, 23);
            m_ProgressBar.TabIndex = 2;
            // 
            // SplashScreen
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            ClientSize = new System.Drawing.Size(284, 262);
            Controls.Add(m_ProgressBar);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SplashScreen";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            ResumeLayout(false);

        }

        #endregion // Private methods
    }
}
