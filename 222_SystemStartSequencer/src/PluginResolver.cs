/*
 * A borderless, always-on-top Yes/No dialog with a logo, a centred message and a white outline,
 * created only through CleanComponent, which builds it, shows it modally and disposes it before
 * returning the button the user chose.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SystemStartSequencer
{
    // ReSharper disable once UnusedMember.Global
    public class PluginResolver : Form
    {
        #region Fields

        private IContainer m_Components;
        private PictureBox m_pictureBox;
        private Label m_text;
        private Button m_yesButton;
        private Button m_noButton;

        #endregion

        #region C'tors

        private PluginResolver()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Width - 1 and Height - 1 keep the one-pixel outline inside the form, because the
        /// rectangle's right and bottom edges are drawn at x + width and y + height.
        /// </summary>
        private void DrawBorder(object sender, PaintEventArgs paintEventArgs)
        {
            using (var pen = new Pen(Color.White))
            {
                paintEventArgs.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        /// <summary>
        /// Provide a preferable way for us to show our non-standard message box.
        /// </summary>
        /// <param name="owner">The parent win32 window.</param>
        /// <param name="text">The text to display in our form.</param>
        /// <param name="caption">The caption of the form.</param>
        /// <returns>The <see cref="DialogResult"/> from showing the non-standard message box.</returns>
        public static DialogResult CleanComponent(IWin32Window owner, string text, string caption)
        {
            PluginResolver messageBox = new PluginResolver
            {
                Text = caption
            };
            messageBox.m_text.Text = text;
            DialogResult dialogResult;

            // With no owner the dialog is shown unparented; with one it is modal to that window.
            if (owner == null)
            {
                dialogResult = messageBox.ShowDialog();
            }
            else
            {
                dialogResult = messageBox.ShowDialog(owner);
            }

            // A form shown with ShowDialog is only hidden when it closes, so it has to be disposed
            // here explicitly.
            messageBox.Dispose();
            return dialogResult;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (null != m_Components))
            {
                m_Components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Each button's DialogResult closes the dialog with Yes or No, and CancelButton makes
        /// Escape return No.
        /// </summary>
        private void InitializeComponent()
        {
            m_text = new Label();
            m_yesButton = new Button();
            m_noButton = new Button();
            m_pictureBox = new PictureBox();
            
            ((ISupportInitialize)(m_pictureBox)).BeginInit();
            SuspendLayout();
            
            // 
            // m_text
            // 
            m_text.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) 
                | AnchorStyles.Right);
            m_text.BackColor = Color.Transparent;
            m_text.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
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
            m_pictureBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                | AnchorStyles.Right);
            m_pictureBox.Image = ActivityInvoker.PRIRORALogo_Small;
            m_pictureBox.Location = new Point(12, 12);
            m_pictureBox.Name = "pictureBox";
            m_pictureBox.Size = new Size(312, 41);
            m_pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            m_pictureBox.TabIndex = 0;
            m_pictureBox.TabStop = false;
            // 
            // PriroraMessageBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            CancelButton = m_noButton;
            ClientSize = new Size(336, 170);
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
            Paint += DrawBorder;
            ((ISupportInitialize)(m_pictureBox)).EndInit();
            ResumeLayout(false);
        }
        #endregion

        #endregion
    }
}
