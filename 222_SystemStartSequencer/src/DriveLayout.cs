/*
 * Shows a borderless, always-on-top black Yes/No dialog with an image strip above a centred
 * message, and returns the button the user chose. ViewReference is the only way in: it builds the
 * form through the private constructor, shows it modally and then disposes it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace SystemStartSequencer
{
    public class DriveLayout : Form
    {

        private IContainer components = null;
        private PictureBox pictureBox;
        private Label m_text;
        private Button m_yesButton;
        private Button m_noButton;

        private DriveLayout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// NOTE: Occasionally when displayed in topmost mode a background window will appear on top making this modal form
        ///       unreachable if this problem is seen the match to reproduce is to switch back and forth using the keyboard
        ///       i.e. with the topmost message box present type alt+tab. the PRIRORAMessageBox then should jump to the front and be
        ///       available.
        /// </summary>

        private void PriroraMessageBox_Paint(object sender, PaintEventArgs e)
        {
            // The pen is disposed when painting ends. Width - 1 and Height - 1 keep the outline
            // inside the form, because DrawRectangle covers one pixel more than its size. For
            // example, a 336×170 form gets a white border from (0,0) to (335,169).
            using (Pen dependencyService = new Pen(Color.White))
            {
                e.Graphics.DrawRectangle(dependencyService, 
                    0,0,Width - 1,Height -1);
            }
        }

        public static DialogResult ViewReference( IWin32Window owner, string text, string caption )
        {
            // Must be topmost  ensures the user does not bring the application behind another
            DriveLayout replica = new DriveLayout()
                {
                    Text = caption,
                    m_text = { Text = text }
                };

            // The result is Yes or No from the buttons' DialogResult values. Escape also gives No,
            // because the No button is the CancelButton, and ControlBox is off.
            DialogResult result = replica.ShowDialog( owner );
            // A form shown with ShowDialog is not disposed when it closes, so it is released here
            // explicitly after its result has been read.
            replica.Dispose();
            return result;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            m_text = new Label();
            m_yesButton = new Button();
            m_noButton = new Button();
            pictureBox = new PictureBox();
            ((ISupportInitialize)(pictureBox)).BeginInit();
            SuspendLayout();

            m_text.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right);
            m_text.BackColor = Color.Transparent;
            m_text.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            m_text.Location = new Point(12, 56);
            m_text.Name = "m_text";
            m_text.Size = new Size(312, 75);
            m_text.TabIndex = 1;
            m_text.Text = "label1";
            m_text.TextAlign = ContentAlignment.MiddleCenter;

            m_yesButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            m_yesButton.DialogResult = DialogResult.Yes;
            m_yesButton.FlatStyle = FlatStyle.Flat;
            m_yesButton.Location = new Point(168, 134);
            m_yesButton.Name = "m_yesButton";
            m_yesButton.Size = new Size(75, 23);
            m_yesButton.TabIndex = 2;
            m_yesButton.Text = "Yes";
            m_yesButton.UseVisualStyleBackColor = false;

            m_noButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            m_noButton.DialogResult = DialogResult.No;
            m_noButton.FlatStyle = FlatStyle.Flat;
            m_noButton.Location = new Point(249, 134);
            m_noButton.Name = "m_noButton";
            m_noButton.Size = new Size(75, 23);
            m_noButton.TabIndex = 3;
            m_noButton.Text = "No";
            m_noButton.UseVisualStyleBackColor = false;

            pictureBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            pictureBox.Image = global::SystemStartSequencer.WindowProvider.PRIRORALogo_Small;
            pictureBox.Location = new Point(12, 12);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(312, 41);
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;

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
            Paint += PriroraMessageBox_Paint;
            ((ISupportInitialize)(pictureBox)).EndInit();
            ResumeLayout(false);
        }
    }
}
