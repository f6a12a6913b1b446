/*
 * Provides a modal, borderless Yes/No dialog with a small logo, a centred message and a thin white
 * frame. The constructor is private, so the only way in is the static CheckFile. CheckFile builds
 * the form through QuoteCondition, fills in the caption and message, shows it modally and disposes
 * it before returning the chosen result. QuoteCondition wires DisposeAction to Paint to draw the
 * frame. Each button carries its own DialogResult, so no click handlers are needed.
 */
#region Using Directives

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion // Using Directives

namespace SystemStartSequencer
{
    public class ToolbarCollection : Form
    {
        #region Construction

        /// <summary>
        /// Private so that instances come only from CheckFile, which disposes each one after use.
        /// </summary>
        private ToolbarCollection()
        {
            QuoteCondition();
        }

        #endregion // Construction

        #region Private event handlers

        /// <summary>
        /// Subtracting 1 from width and height keeps the right and bottom edges of the 1-pixel
        /// rectangle inside the form. DrawRectangle covers x to x+width inclusive, so using Width
        /// itself would draw one pixel past the visible edge.
        /// </summary>
        private void DisposeAction(object sender, PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.White))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width-1, this.Height-1);
            }
        }

        #endregion // Private event handlers

        #region Public methods

        /// <summary>
        /// Used to display a fancy "PRIRORA Message Box" with Yes/No options
        /// </summary>
        public static DialogResult CheckFile(IWin32Window owner, string text, string caption)
        {
            ToolbarCollection mbox = new ToolbarCollection();

            // With FormBorderStyle None there is no title bar, so the caption is stored in Text
            // but is not drawn on the form itself.
            mbox.Text = caption;
            // Replaces the "label1" placeholder that QuoteCondition gives the label.
            mbox.m_text.Text = text;

            // ShowDialog blocks until a button closes the form. Yes returns DialogResult.Yes and
            // No returns DialogResult.No. Escape also returns No, because m_noButton is the
            // CancelButton.
            DialogResult result = mbox.ShowDialog(owner);
            // A modal form is hidden rather than disposed when ShowDialog returns, so the form and
            // its controls are released here explicitly.
            mbox.Dispose();
            return result;
        }

        #endregion // Public methods

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion // Protected methods

        #region Private fields

        private IContainer components;
        private PictureBox m_pictureBox;
        private Label m_text;
        private Button m_yesButton;
        private Button m_noButton;

        #endregion // Private fields

        #region Private methods

        void QuoteCondition()
        {
            m_text = new System.Windows.Forms.Label();
            m_yesButton = new System.Windows.Forms.Button();
            m_noButton = new System.Windows.Forms.Button();
            m_pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(m_pictureBox)).BeginInit();
            SuspendLayout();
            // 
            // m_text
            // 
            m_text.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            m_text.BackColor = System.Drawing.Color.Transparent;
            m_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            m_text.Location = new System.Drawing.Point(12, 56);
            m_text.Name = "m_text";
            // The label is anchored on all four sides, so it grows with the form and centres the
            // message in the space between the logo and the buttons.
            m_text.Size = new System.Drawing.Size(312, 75);
            m_text.TabIndex = 1;
            m_text.Text = "label1";
            m_text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_yesButton
            // 
            m_yesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // Giving the button a DialogResult makes a click close the modal form with that
            // result, without a Click handler.
            m_yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            m_yesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            m_yesButton.Location = new System.Drawing.Point(168, 134);
            m_yesButton.Name = "m_yesButton";
            m_yesButton.Size = new System.Drawing.Size(75, 23);
            m_yesButton.TabIndex = 2;
            m_yesButton.Text = "Yes";
            m_yesButton.UseVisualStyleBackColor = false;
            // 
            // m_noButton
            // 
            m_noButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            m_noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            m_noButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            m_noButton.Location = new System.Drawing.Point(249, 134);
            m_noButton.Name = "m_noButton";
            m_noButton.Size = new System.Drawing.Size(75, 23);
            m_noButton.TabIndex = 3;
            m_noButton.Text = "No";
            m_noButton.UseVisualStyleBackColor = false;
            // 
            // m_pictureBox
            // 
            m_pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            m_pictureBox.Image = PageSet.PRIRORALogo_Small;
            m_pictureBox.Location = new System.Drawing.Point(12, 12);
            m_pictureBox.Name = "pictureBox";
            m_pictureBox.Size = new System.Drawing.Size(312, 41);
            // Zoom scales the logo to fit the 312x41 box while keeping its aspect ratio.
            m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            m_pictureBox.TabIndex = 0;
            m_pictureBox.TabStop = false;
            // 
            // PriroraMessageBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Black;
            // Escape presses m_noButton, so dismissing the box with the keyboard counts as No.
            CancelButton = m_noButton;
            ClientSize = new System.Drawing.Size(336, 170);
            ControlBox = false;
            Controls.Add(m_noButton);
            Controls.Add(m_yesButton);
            Controls.Add(m_text);
            Controls.Add(m_pictureBox);
            // Double buffering keeps the black background and white frame from flickering while
            // they are repainted.
            DoubleBuffered = true;
            ForeColor = System.Drawing.Color.White;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "PriroraMessageBox";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "PRIRORAMessageBox";
            // TopMost keeps the question above windows that are not topmost, so other applications
            // cannot hide it.
            TopMost = true;
            // The frame is drawn again on every paint, so it follows the form's current size.
            Paint += new System.Windows.Forms.PaintEventHandler(DisposeAction);
            ((System.ComponentModel.ISupportInitialize)(m_pictureBox)).EndInit();
            ResumeLayout(false);
        }

        #endregion // Private methods
    }
}
