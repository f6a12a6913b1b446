/*
 * Shows a borderless, topmost, black yes/no prompt. The static EditPath builds the form, puts the
 * caller's message into the centred label, shows it modally over the owner, disposes it and
 * returns which button closed it. The form has no border of its own, so its Paint handler draws a
 * thin white frame.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SystemStartSequencer
{
    public class DiskFactory : Form
    {
        #region Private Fields

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private PictureBox pictureBox;
        private Label m_text;
        private Button m_yesButton;
        private Button m_noButton;

        #endregion

        #region Private Constructors

        /// <summary>
        /// The constructor is private, so callers can only reach the dialog through EditPath.
        /// </summary>
        private DiskFactory ()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void OnFormPaint(object sender, PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.White))
            {
                // Subtracting one keeps the frame inside the form, because DrawRectangle covers
                // width plus one pixel. With a 336-pixel-wide client, x runs from 0 to 335.
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        #endregion

        #region Public Methods

        public static DialogResult EditPath (IWin32Window owner, string text, string caption)
        {
            DiskFactory dialog = new DiskFactory
            {
                Text = caption
            };
            dialog.m_text.Text = text;
            // Clicking Yes returns DialogResult.Yes. Clicking No, or pressing Escape through
            // CancelButton, returns DialogResult.No.
            DialogResult result = dialog.ShowDialog(owner);
            // A form shown with ShowDialog is hidden rather than disposed when it closes, so it
            // must be disposed here.
            dialog.Dispose();

            return result;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose( disposing );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_text = new Label();
            m_yesButton = new Button();
            m_noButton = new Button();
            pictureBox = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).BeginInit();
            SuspendLayout();
            // 
            // m_text
            // 
            m_text.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
                            | AnchorStyles.Left) 
                            | AnchorStyles.Right;
            m_text.BackColor = Color.Transparent;
            m_text.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point,
            ((byte)(0)));
            m_text.Location = new Point(12, 56);
            m_text.Name = "m_text";
            m_text.Size = new Size(312, 75);
            m_text.TabIndex = 1;
            m_text.Text = "label1";
            m_text.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // m_yesButton
            // 
            m_yesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_yesButton.DialogResult = DialogResult.Yes;
            m_yesButton.FlatStyle = FlatStyle.Flat;
            m_yesButton.Location = new Point(168, 134);
            m_yesButton.Name = "m_yesButton";
            m_yesButton.Size = new Size(75, 23);
            m_yesButton.TabIndex = 2;
            m_yesButton.Text = "Yes";
            m_yesButton.UseVisualStyleBackColor = false;
            // 
            // m_noButton
            // 
            m_noButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_noButton.DialogResult = DialogResult.No;
            m_noButton.FlatStyle = FlatStyle.Flat;
            m_noButton.Location = new Point(249, 134);
            m_noButton.Name = "m_noButton";
            m_noButton.Size = new Size(75, 23);
            m_noButton.TabIndex = 3;
            m_noButton.Text = "No";
            m_noButton.UseVisualStyleBackColor = false;
            // 
            // pictureBox
            // 
            pictureBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left) 
                            | AnchorStyles.Right;
            pictureBox.Image = global::SystemStartSequencer.Resources.PRIRORALogo_Small;
            pictureBox.Location = new Point(12, 12);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(312, 41);
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;
            // 
            // PriroraMessageBox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            CancelButton = m_noButton;
            ClientSize = new Size(336, 170);
            ControlBox = false;
            Controls.Add(m_noButton);
            Controls.Add(m_yesButton);
            Controls.Add(m_text);
            Controls.Add(pictureBox);
            DoubleBuffered = true;
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            Name = "PriroraMessageBox";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PRIRORAMessageBox";
            TopMost = true;
            Paint += OnFormPaint;
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}
