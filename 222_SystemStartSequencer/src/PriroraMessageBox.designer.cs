namespace SystemStartSequencer
{
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    class PriroraMessageBox : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer m_components = null;
        private System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.Label m_text;
        private System.Windows.Forms.Button m_yesButton;
        private System.Windows.Forms.Button m_noButton;

        /// <summary>
        /// Prevents a default instance of the <see cref="PriroraMessageBox"/> class from being created.
        /// </summary>
        private PriroraMessageBox()
        {
            // The InitializeComponent() call is required for Windows Forms designer support.
            InitializeComponent();
        }
        private void AddBorder(object sender, PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.White))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
        /// <summary>
        /// Displays the message box.
        /// </summary>
        /// <param name="owner">The owning <see cref="System.Windows.Forms.IWin32Window"/>.</param>
        /// <param name="text">The text.</param>
        /// <param name="title">The title.</param>
        /// <returns>
        ///   The <see cref="DialogResult"/> chosen by the user.
        /// </returns>
        public static DialogResult DisconnectServer(IWin32Window owner, string text, string title)
        {
            PriroraMessageBox box = new PriroraMessageBox();
            box.Text = title;
            box.m_text.Text = text;
            DialogResult result = box.ShowDialog(owner);
            box.Dispose();
            return result;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && m_components != null)
            {
                m_components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_text = new System.Windows.Forms.Label();
            this.m_yesButton = new System.Windows.Forms.Button();
            this.m_noButton = new System.Windows.Forms.Button();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)this.m_pictureBox).BeginInit();
            this.SuspendLayout();
            // 
            // m_text
            // 
            m_text.Anchor = ((System.Windows.Forms.AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            m_text.BackColor = Color.Transparent;
            m_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            m_text.Location = new System.Drawing.Point(12, 56);
            m_text.Name = "m_text";
            m_text.Size = new System.Drawing.Size(312, 75);
            m_text.TabIndex = 1;
            m_text.Text = "label1";
            m_text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_yesButton
            // 
            m_yesButton.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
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
            m_noButton.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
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
            this.m_pictureBox.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            this.m_pictureBox.Image = (Image)OptionsStack.PRIRORALogo_Small;
            this.m_pictureBox.Location = new System.Drawing.Point(12, 12);
            this.m_pictureBox.Name = "pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(312, 41);
            this.m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_pictureBox.TabIndex = 0;
            this.m_pictureBox.TabStop = false;

            // 
            // PriroraMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.CancelButton = m_noButton;
            this.ClientSize = new System.Drawing.Size(336, 170);
            this.ControlBox = false;
            this.Controls.Add(m_noButton);
            this.Controls.Add(m_yesButton);
            this.Controls.Add(m_text);
            this.Controls.Add(m_pictureBox);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PriroraMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PRIRORAMessageBox";
            this.TopMost = true;
            this.Paint += AddBorder;
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
