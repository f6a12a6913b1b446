/*
 * A borderless, always-on-top Yes/No confirmation dialog. The static method creates a private
 * instance, sets the caption and message, and shows it modally over the owner. It then disposes
 * the form and returns the button's result. Yes gives DialogResult.Yes; No and Escape (through
 * CancelButton) give DialogResult.No. Each Paint draws a one-pixel white frame, because the form
 * has no system border.
 */
namespace SystemStartSequencer
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A borderless message box in the house style with Yes and No buttons.
    /// </summary>
    public class ActivitySerializer : Form
    {
        private System.ComponentModel.IContainer m_Components;
        private System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.Label m_text;
        private System.Windows.Forms.Button m_yesButton;
        private System.Windows.Forms.Button m_noButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivitySerializer"/> class.
        /// </summary>
        private ActivitySerializer()
        {
            // The constructor is private, so instances are only made through CopyComponent.
            InitializeComponent();
        }

        /// <summary>
        /// Paints this form.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Paint event args.</param>
        private void MessageBox_Paint(object sender, PaintEventArgs e)
        {
            using (var pen = new Pen(Color.White))
            {
                // Subtracting one keeps the outline inside the form. DrawRectangle covers x
                // through x+width, so a 336-pixel-wide form is drawn from column 0 to column 335.
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        /// <summary>
        /// Shows a custom MessageBox modally.
        /// </summary>
        /// <param name="owner">The appliation that shows the modal.</param>
        /// <param name="text">text to show.</param>
        /// <param name="caption">The caption for modal.</param>
        /// <returns>The dialogresult of the modal.</returns>
        public static DialogResult CopyComponent(IWin32Window owner, string text, string caption)
        {
            ActivitySerializer messageBox = new ActivitySerializer();
            messageBox.Text = caption;
            messageBox.m_text.Text = text;
            // This blocks until a button closes the form. Each button's DialogResult becomes the
            // return value.
            DialogResult res = messageBox.ShowDialog(owner);
            // ShowDialog does not dispose a modal form when it closes, so it is released here
            // after the result is read.
            messageBox.Dispose();
            return res;
        }

        /// <summary>
        /// Disposed of managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on the explicit dispose path, not from the
            // finalizer.
            if (disposing && (this.m_Components != null))
            {
                this.m_Components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_text = new System.Windows.Forms.Label();
            this.m_yesButton = new System.Windows.Forms.Button();
            this.m_noButton = new System.Windows.Forms.Button();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            this.m_text.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_text.BackColor = System.Drawing.Color.Transparent;
            this.m_text.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_text.Location = new System.Drawing.Point(12, 56);
            this.m_text.Name = "m_text";
            this.m_text.Size = new System.Drawing.Size(312, 75);
            this.m_text.TabIndex = 1;
            this.m_text.Text = "label1";
            this.m_text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.m_yesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.m_yesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_yesButton.Location = new System.Drawing.Point(168, 134);
            this.m_yesButton.Name = "m_yesButton";
            this.m_yesButton.Size = new System.Drawing.Size(75, 23);
            this.m_yesButton.TabIndex = 2;
            this.m_yesButton.Text = "Yes";
            this.m_yesButton.UseVisualStyleBackColor = false;
            this.m_noButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.m_noButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_noButton.Location = new System.Drawing.Point(249, 134);
            this.m_noButton.Name = "m_noButton";
            this.m_noButton.Size = new System.Drawing.Size(75, 23);
            this.m_noButton.TabIndex = 3;
            this.m_noButton.Text = "No";
            this.m_noButton.UseVisualStyleBackColor = false;
            this.m_pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pictureBox.Image = global::SystemStartSequencer.DatabaseDesigner.PRIRORALogo_Small;
            this.m_pictureBox.Location = new System.Drawing.Point(12, 12);
            this.m_pictureBox.Name = "pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(312, 41);
            this.m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_pictureBox.TabIndex = 0;
            this.m_pictureBox.TabStop = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.CancelButton = this.m_noButton;
            this.ClientSize = new System.Drawing.Size(336, 170);
            this.ControlBox = false;
            this.Controls.Add(this.m_noButton);
            this.Controls.Add(this.m_yesButton);
            this.Controls.Add(this.m_text);
            this.Controls.Add(this.m_pictureBox);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PriroraMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PRIRORAMessageBox";
            this.TopMost = true;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MessageBox_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
