/*
 * A borderless, always-on-top black dialog that shows a logo, a centered message and Yes/No
 * buttons. It draws its own white outline because the window has no frame. Callers reach it only
 * through the static CleanForm, since the constructor is private. CleanForm builds a fresh
 * instance, fills the caption and text, shows it modally against the owner and disposes it once a
 * button closes it. The No button is also the CancelButton, so pressing Escape returns No.
 */
namespace SystemStartSequencer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using JetBrains.Annotations;

    /// <summary>
    /// Defines a mechanism to display a message box.
    /// </summary>
    public class MemoryStream : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private PictureBox m_pictureBox;
        private Label m_text;
        private Button m_yesButton;
        private Button m_noButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryStream"/> class.
        /// </summary>
        private MemoryStream()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Paint handler wired in InitializeComponent. The pen covers the pixel at x + width, so
        /// the size is reduced by one to keep the edge visible: on the 336-pixel-wide form the
        /// right line lands on column 335, the last one on screen.
        /// </summary>
        private void DrawBorder(Object sender, PaintEventArgs e)
        {
            using (Pen borderPen = new Pen(Color.White))
            {
                e.Graphics.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        /// <summary>
        /// Shows the message box modally with Yes and No buttons.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="text">The text.</param>
        /// <param name="caption">The caption.</param>
        /// <returns>The button the user chose.</returns>
        public static DialogResult CleanForm([NotNull] IWin32Window owner, [NotNull] String text, [NotNull] String caption)
        {
            using (MemoryStream messageBox = new MemoryStream())
            {
                messageBox.Text = caption;
                messageBox.m_text.Text = text;
                // ShowDialog returns the DialogResult set on the clicked button, Yes or No. The
                // using block disposes the form only after that value has been read.
                return messageBox.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///   <b>true</b> if managed resources should be disposed; otherwise, <b>false</b>.
        /// </param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            //
            // m_text
            //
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
            //
            // m_yesButton
            //
            this.m_yesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.m_yesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_yesButton.Location = new System.Drawing.Point(168, 134);
            this.m_yesButton.Name = "m_yesButton";
            this.m_yesButton.Size = new System.Drawing.Size(75, 23);
            this.m_yesButton.TabIndex = 2;
            this.m_yesButton.Text = "Yes";
            this.m_yesButton.UseVisualStyleBackColor = false;
            //
            // m_noButton
            //
            this.m_noButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.m_noButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_noButton.Location = new System.Drawing.Point(249, 134);
            this.m_noButton.Name = "m_noButton";
            this.m_noButton.Size = new System.Drawing.Size(75, 23);
            this.m_noButton.TabIndex = 3;
            this.m_noButton.Text = "No";
            this.m_noButton.UseVisualStyleBackColor = false;
            //
            // m_pictureBox
            //
            this.m_pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pictureBox.Image = global::SystemStartSequencer.BookmarkLayout.PRIRORALogo_Small;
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
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DrawBorder);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
    }

}
