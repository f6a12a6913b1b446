/*
 * Builds and shows a borderless, always-on-top Yes/No dialog entirely in code. Callers use only
 * the static PublishDialog, which creates an instance through the private constructor, fills in
 * the title and message, shows it modally over the owner and disposes it before returning the
 * user's choice. BuildSymbol lays out a logo, a centered message label and two buttons on a black
 * background. The Paint handler draws the only visible edge, because the form has no system
 * border.
 */
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;

namespace SystemStartSequencer
{
    public class FormDesigner : Form
    {
        #region Constructors
        //------------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        private FormDesigner()
        {
            // This must run before any property is set, because PublishDialog's object initializer
            // writes into the label created here.
            BuildSymbol();
        }
        //------------------------------------------------------------------------------
        #endregion

        #region Event Handlers
        //---------------------------------------------------------------------------
        /// <summary>
        /// Draw a white border around the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>This is necessary because we've used "FormBorderStyle.None" for this dialog box.</remarks>
        private void PublishTreeNode(object sender, PaintEventArgs e)
        {
            // A new pen is created and disposed on every paint, so no drawing resource outlives
            // the handler.
            using (Pen pen = new Pen(Color.White))
            {
                // Offset the rectangle by one pixel up and left
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
        //---------------------------------------------------------------------------
        #endregion

        #region Public Member Functions
        //------------------------------------------------------------------------------
        /// <summary>
        /// Show a Yes/No message box.
        /// </summary>
        /// <param name="owner">Will always appear over this owner.</param>
        /// <param name="message">Body text.</param>
        /// <param name="title">Box title.</param>
        /// <returns>The result of the box.</returns>
        /// <remarks>Because this message box is created dynamically, the caller does not
        /// create an instance of this class.  Rather, the user calls this static member
        /// function to get a MessageBox.</remarks>
        public static DialogResult PublishDialog(IWin32Window owner, string message, string title)
        {
            // The initializer runs after the constructor, so it replaces the placeholder form
            // title and the label's "label1" text. The nested form sets Text on the existing label
            // rather than assigning a new one.
            FormDesigner box = new FormDesigner
            {
                Text = title,
                userDataAvailable = { Text = message }
            };

            // This blocks until a button with a DialogResult closes the form. Escape maps to the
            // No button through CancelButton, and there is no close box, so the result is normally
            // Yes or No.
            DialogResult result = box.ShowDialog(owner);
            // A form shown with ShowDialog is not disposed when it closes, so it is released
            // explicitly once the result has been read.
            box.Dispose();
            return result;
        }
        //---------------------------------------------------------------------------
        #endregion

        #region Protected and Private Member Functions
        //------------------------------------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks><list>
        /// <item>true if managed resources should be disposed; otherwise, false.</item>
        /// </list></remarks>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit dispose. The child controls in
            // Controls are released by base.Dispose.
            if (disposing && (handlerCount != null))
            {
                handlerCount.Dispose();
            }
            base.Dispose(disposing);
        }
        //------------------------------------------------------------------------------
        private void BuildSymbol()
        {
            userDataAvailable = new Label();
            uriToken = new Button();
            valuesToken = new Button();
            generatorCollection = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(generatorCollection)).BeginInit();
            // Layout is suspended while bounds and anchors are set, then resumed at the end of
            // this method.
            SuspendLayout();
            // 
            // m_text
            // 
            userDataAvailable.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
			| AnchorStyles.Left)| AnchorStyles.Right)));
            userDataAvailable.BackColor = Color.Transparent;
            userDataAvailable.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // The label spans x 12 to 324 of the 336-pixel client width, leaving a 12-pixel margin
            // on each side. Its height of 75 ends at y 131, just above the buttons.
            userDataAvailable.Location = new Point(12, 56);
            userDataAvailable.Name = "m_text";
            userDataAvailable.Size = new Size(312, 75);
            userDataAvailable.TabIndex = 1;
            userDataAvailable.Text = "label1";
            userDataAvailable.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // m_yesButton
            // 
            uriToken.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            // Clicking this button closes the modal form and hands Yes back to ShowDialog.
            uriToken.DialogResult = DialogResult.Yes;
            uriToken.FlatStyle = FlatStyle.Flat;
            // Yes runs from x 168 to 243 and No from 249 to 324. That gives a 6-pixel gap and the
            // same 12-pixel right margin as the label, and both buttons end at y 157 of 170.
            uriToken.Location = new Point(168, 134);
            uriToken.Name = "m_yesButton";
            uriToken.Size = new Size(75, 23);
            uriToken.TabIndex = 2;
            uriToken.Text = "Yes";
            uriToken.UseVisualStyleBackColor = false;
            // 
            // m_noButton
            // 
            valuesToken.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            valuesToken.DialogResult = DialogResult.No;
            valuesToken.FlatStyle = FlatStyle.Flat;
            valuesToken.Location = new Point(249, 134);
            valuesToken.Name = "m_noButton";
            valuesToken.Size = new Size(75, 23);
            valuesToken.TabIndex = 3;
            valuesToken.Text = "No";
            valuesToken.UseVisualStyleBackColor = false;
            // 
            // pictureBox
            // 
            generatorCollection.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
			| AnchorStyles.Right)));
            // Zoom scales the logo to fit the 312-by-41 box without distorting its aspect ratio.
            generatorCollection.Image = AssemblyStack.PRIRORALogo_Small;
            generatorCollection.Location = new Point(12, 12);
            generatorCollection.Name = "pictureBox";
            generatorCollection.Size = new Size(312, 41);
            generatorCollection.SizeMode = PictureBoxSizeMode.Zoom;
            generatorCollection.TabIndex = 0;
            generatorCollection.TabStop = false;
            // 
            // PriroraMessageBox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            // Escape presses No, so dismissing the box counts as a refusal.
            CancelButton = valuesToken;
            ClientSize = new Size(336, 170);
            ControlBox = false;
            Controls.Add(valuesToken);
            Controls.Add(uriToken);
            Controls.Add(userDataAvailable);
            Controls.Add(generatorCollection);
            // Double buffering avoids flicker when the border is repainted.
            DoubleBuffered = true;
            ForeColor = Color.White;
            // With no system frame, the window edge exists only because PublishTreeNode draws it.
            FormBorderStyle = FormBorderStyle.None;
            Name = "PriroraMessageBox";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PRIRORAMessageBox";
            // TopMost keeps the box above other windows even when the owner is not in front.
            TopMost = true;
            Paint += PublishTreeNode;
            ((System.ComponentModel.ISupportInitialize)(generatorCollection)).EndInit();
            // Passing false defers the layout pass until the form is first shown.
            ResumeLayout(false);
        }
        //------------------------------------------------------------------------------
        #endregion

        #region Private Member Data

        private IContainer handlerCount;
        private PictureBox generatorCollection;
        private Label userDataAvailable;
        private Button uriToken;
        private Button valuesToken;
        #endregion
    }
}
