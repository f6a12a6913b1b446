/*
 * Builds and shows a small borderless modal Yes/No dialog: a logo strip, a centered message label
 * and two flat buttons on a black background. ViewPlugin creates the form (whose constructor lays
 * out every control), puts the caption and message on it, and blocks until the user answers. Paint
 * adds a one-pixel white frame, because the form has no system border of its own.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using static SystemStartSequencer.StreamSite;

namespace SystemStartSequencer
{
    /// <summary>
    /// A very simple message box that works in a very similar way to the built-in one.
    /// </summary>
    public class TeltanexScope : Form
    {
        #region Constructors

        private TeltanexScope()
        {
            // The controls must exist before ViewPlugin's object initializer writes into m_text.
            CleanDatabase();
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Shows a yes/no message box with the specified text and caption.
        /// </summary>
        public static DialogResult ViewPlugin(IWin32Window owner,
            string text,
            string caption)
        {
            // The nested initializer sets Text on the label that CleanDatabase already built. It
            // does not replace the label, so its layout and font settings are kept.
            var messageBox = new TeltanexScope {Text = caption, m_text = {Text = text}};

            // This blocks until Yes, No or Escape closes the form. Each button's DialogResult
            // becomes the return value, and Escape gives No through CancelButton.
            var result = messageBox.ShowDialog(owner);

            // A form shown with ShowDialog is not disposed when it closes, so it is released here
            // once the result has been read.
            messageBox.Dispose();

            return result;
        }

        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods
        private void SplitClient(object sender, PaintEventArgs e)
        {
            // DrawRectangle covers width+1 by height+1 pixels. With Width 336 the frame runs from
            // x=0 to x=335, so the right and bottom edges stay visible inside the form.
            using (var pen = new Pen(Color.White))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        #endregion

        #region Component Designer Generated Code

        private IContainer components;
        private PictureBox m_pictureBox;
        private Label m_text;
        private Button m_yesButton;
        private Button m_noButton;

        private void CleanDatabase()
        {
            m_text = new Label();
            m_yesButton = new Button();
            m_noButton = new Button();
            m_pictureBox = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            // Layout is suspended while controls are configured and added, so the form is not laid
            // out again after every change.
            SuspendLayout();
            // 
            // m_text
            // 
            m_text.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom)
            | (AnchorStyles.Left)
            | (AnchorStyles.Right);
            m_text.BackColor = Color.Transparent;
            m_text.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            m_text.Location = new Point(12, 56);
            m_text.Name = "m_text";
            m_text.Size = new Size(312, 75);
            m_text.TabIndex = 1;
            m_text.Text = "label1";
            m_text.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // m_yesButton
            // 
            m_yesButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            m_yesButton.DialogResult = DialogResult.Yes;
            m_yesButton.FlatStyle = FlatStyle.Flat;
            // The buttons sit 134 to 157 px down in the 336×170 client area. No ends at x=324 and
            // Yes ends at x=243, which leaves a 12 px right margin and a 6 px gap between them.
            m_yesButton.Location = new Point(168, 134);
            m_yesButton.Name = "m_yesButton";
            m_yesButton.Size = new Size(75, 23);
            m_yesButton.TabIndex = 2;
            m_yesButton.Text = "Yes";
            m_yesButton.UseVisualStyleBackColor = false;
            // 
            // m_noButton
            // 
            m_noButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            m_noButton.DialogResult = DialogResult.No;
            m_noButton.FlatStyle = FlatStyle.Flat;
            m_noButton.Location = new Point(249, 134);
            m_noButton.Name = "m_noButton";
            m_noButton.Size = new Size(75, 23);
            m_noButton.TabIndex = 3;
            m_noButton.Text = "No";
            m_noButton.UseVisualStyleBackColor = false;
            // 
            // m_pictureBox
            // 
            m_pictureBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left)
            | (AnchorStyles.Right);
            // The image comes from StreamSite, brought in by the using static directive.
            m_pictureBox.Image = PRIRORALogo_Small;
            m_pictureBox.Location = new Point(12, 12);
            m_pictureBox.Name = "pictureBox";
            m_pictureBox.Size = new Size(312, 41);
            m_pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            m_pictureBox.TabIndex = 0;
            m_pictureBox.TabStop = false;
            // 
            // PriroraMessageBox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            CancelButton = m_noButton;
            ClientSize = new Size(336, 170);
            // With no control box and no border, the buttons and Escape are the only ways to close
            // the dialog.
            ControlBox = false;
            Controls.Add(m_noButton);
            Controls.Add(m_yesButton);
            Controls.Add(m_text);
            Controls.Add(m_pictureBox);
            DoubleBuffered = true;
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Name = "PriroraMessageBox";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PRIRORAMessageBox";
            TopMost = true;
            Paint += SplitClient;
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}
