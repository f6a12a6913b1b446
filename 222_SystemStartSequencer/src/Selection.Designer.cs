using System.Drawing;
using System.Windows.Forms;

namespace SystemStartSequencer
{
    public class Selection : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label m_text;
        private System.Windows.Forms.Button m_yesButton;
        private System.Windows.Forms.Button m_noButton;

        private Selection() {InitializeComponent();}

        private void BuildQueue(object sender, PaintEventArgs e) {
            using (Pen p = new Pen(Color.White)) e.Graphics.DrawRectangle(p, 0, 0, Width-1, Height-1);
        }
  
        public static DialogResult ChangeToolbox(IWin32Window owner, string text, string caption) {
            Selection messageBox = new Selection {Text = caption, m_text = {Text = text}};
            DialogResult result = messageBox.ShowDialog(owner);
            messageBox.Dispose();
            return result;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            m_text = new System.Windows.Forms.Label();
            m_yesButton = new System.Windows.Forms.Button();
            m_noButton = new System.Windows.Forms.Button();
            pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).BeginInit();
            SuspendLayout();
            // 
            // m_text
            // 
            m_text.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            m_text.BackColor = System.Drawing.Color.Transparent;
            m_text.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            m_text.Location = new System.Drawing.Point(12, 56);
            m_text.Name = "m_text";
            m_text.Size = new System.Drawing.Size(312, 75);
            m_text.TabIndex = 1;
            m_text.Text = "label1";
            m_text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_yesButton
            // 
            m_yesButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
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
            m_noButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            m_noButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            m_noButton.Location = new System.Drawing.Point(249, 134);
            m_noButton.Name = "m_noButton";
            m_noButton.Size = new System.Drawing.Size(75, 23);
            m_noButton.TabIndex = 3;
            m_noButton.Text = "No";
            m_noButton.UseVisualStyleBackColor = false;
            // 
            // pictureBox
            // 
            pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            pictureBox.Image = AddinInfo.PRIRORALogo_Small;
            pictureBox.Location = new System.Drawing.Point(12, 12);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new System.Drawing.Size(312, 41);
            pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;
            // 
            // Selection
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Black;
            CancelButton = m_noButton;
            ClientSize = new System.Drawing.Size(336, 170);
            Controls.Add(m_noButton);
            Controls.Add(m_yesButton);
            Controls.Add(m_text);
            Controls.Add(pictureBox);
            ControlBox = false;
            DoubleBuffered = true;
            ForeColor = System.Drawing.Color.White;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "PriroraMessageBox";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "PRIRORAMessageBox";
            TopMost = true;
            Paint += BuildQueue;
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
