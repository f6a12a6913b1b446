/*
 * Code-behind for a control that holds a visible text box and a password box. It keeps keyboard
 * focus on whichever box is shown by taking focus back whenever the box becomes visible, loses
 * focus, or changes its text. Password edits are copied into the text box, and every text change
 * is pushed to the text box's binding source at once. A keyboard-driven selection is kept in
 * shared fields: SetSelectStartIndex must run first to set the anchor, then the Increment,
 * Decrement, Up and Down methods move its other end, and Deselect ends it. There are also helpers
 * for flipping the number's sign, clearing, copy and paste.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Interaction logic for KeyboardTextDisplay.xaml
    /// </summary>
    public partial class KeyboardTextDisplay : UserControl
    {
        /// <summary>
        /// A touch anywhere inside the control moves focus to the text box, even when the password
        /// box is the one shown.
        /// </summary>
        public KeyboardTextDisplay()
        {
            this.InitializeComponent();
            this.PreviewTouchDown += OnPreviewTouchDown;
        }

        private void OnPreviewTouchDown(object sender, TouchEventArgs touchEventArgs)
        {
            this.SetFocusOnTextBox(this.KeyboardTextBox);
        }

        private void SetFocusOnTextBox(IInputElement textBox)
        {
            textBox.Focus();
            Keyboard.Focus(textBox);
        }

        /// <summary>
        /// Each handler returns early in the designer, so focus and text are not changed at design
        /// time.
        /// </summary>
        private void KeyboardTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (this.KeyboardTextBox.IsVisible)
                SetFocusOnTextBox(this.KeyboardTextBox);
        }

        private void PasswordTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (this.PasswordTextBox.IsVisible)
                SetFocusOnTextBox(this.PasswordTextBox);
        }

        /// <summary>
        /// Taking focus back as soon as it is lost means the visible box holds keyboard focus for
        /// as long as it is shown.
        /// </summary>
        private void KeyboardTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (this.KeyboardTextBox.IsVisible)
                SetFocusOnTextBox(this.KeyboardTextBox);
        }

        private void PasswordTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (this.PasswordTextBox.IsVisible)
                SetFocusOnTextBox(this.PasswordTextBox);
        }

        private void KeyboardTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            SetFocusOnTextBox(this.KeyboardTextBox);
            // While selecting, a text change collapses the anchor and the moving end onto the new
            // caret, so the next move starts from where the edit left the caret.
            if (_isSelecting)
            {
                _selectFromIndex = this.KeyboardTextBox.CaretIndex;
                _selectToIndex = this.KeyboardTextBox.CaretIndex;
            }

            // Pushes the text to the source right away, whatever the binding's update trigger is;
            // a box without a binding has no expression and is skipped.
            BindingExpression expression = this.KeyboardTextBox.GetBindingExpression(TextBox.TextProperty);
            expression?.UpdateSource();
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            SetFocusOnTextBox(this.PasswordTextBox);
            // Setting Text raises KeyboardTextBox_TextChanged, which updates the bound value, so
            // the password reaches the source through the text box.
            this.KeyboardTextBox.Text = this.PasswordTextBox.Password;
        }

        private void KeyboardTextBox_SelectChanged(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Tells the keyboard whether any text is selected so it can enable copying; nothing
            // happens when no callback is set.
            CommonKeyboard.RefreshCopyEnabledCallback?.Invoke(this.KeyboardTextBox.SelectedText.Length > 0);
        }

        /// <summary>
        /// _selectFromIndex is the fixed anchor and _selectToIndex the moving end.
        /// _selectStartPixel keeps the x position used for vertical moves, where -1 means not yet
        /// set.
        /// </summary>
        private int _selectFromIndex, _selectToIndex;
        private bool _isSelecting;
        private double _selectStartPixel = -1;
        public void SetSelectStartIndex()
        {
            _selectFromIndex = this.KeyboardTextBox.CaretIndex;
            _selectToIndex = this.KeyboardTextBox.CaretIndex;
            _isSelecting = true;
        }

        /// <summary>
        /// Collapses the selection, puts the caret at the moving end, resets the remembered x
        /// position and scrolls that line into view.
        /// </summary>
        public void Deselect()
        {
            this.KeyboardTextBox.Select(this.KeyboardTextBox.CaretIndex, 0);
            this.KeyboardTextBox.CaretIndex = _selectToIndex;
            _isSelecting = false;
            _selectStartPixel = -1;
            this.KeyboardTextBox.ScrollToLine(this.KeyboardTextBox.GetLineIndexFromCharacterIndex(_selectToIndex));
        }

        public void IncrementSelectIndex()
        {
            // The end stops at the text length. Select always takes the smaller index as its
            // start: with anchor 5 and end 3, one increment gives end 4 and Select(4, 1).
            if (_selectToIndex < this.KeyboardTextBox.Text.Length)
            {
                _selectToIndex++;
            }

            if (_selectFromIndex <= _selectToIndex)
            {
                this.KeyboardTextBox.Select(_selectFromIndex, _selectToIndex - _selectFromIndex);
            }
            else
            {
                this.KeyboardTextBox.Select(_selectToIndex, _selectFromIndex - _selectToIndex);
            }

            Point currentPixel = this.KeyboardTextBox.GetRectFromCharacterIndex(_selectToIndex).Location;
            // Horizontal moves reset the column that later Up and Down moves aim for.
            _selectStartPixel = currentPixel.X;
        }

        public void DecrementSelectIndex()
        {
            // The end stops at index 0, so the selection never starts before the text.
            if (_selectToIndex != 0)
            {
                _selectToIndex--;
            }

            if (_selectFromIndex <= _selectToIndex)
            {
                this.KeyboardTextBox.Select(_selectFromIndex, _selectToIndex - _selectFromIndex);
            }
            else
            {
                this.KeyboardTextBox.Select(_selectToIndex, _selectFromIndex - _selectToIndex);
            }
            Point currentPixel = this.KeyboardTextBox.GetRectFromCharacterIndex(_selectToIndex).Location;
            _selectStartPixel = currentPixel.X;
        }

        public void UpSelect()
        {
            // On the first line the end stays put and only the selection is applied again.
            if (this.KeyboardTextBox.GetLineIndexFromCharacterIndex(_selectToIndex) > 0)
            {
                Point currentPixel = this.KeyboardTextBox.GetRectFromCharacterIndex(_selectToIndex).Location;

                // Up and Down never update the remembered x position, so repeated vertical moves
                // keep the same column across lines of different lengths.
                if (_selectStartPixel == -1)
                    _selectStartPixel = currentPixel.X;

                // The probe point sits half a font size above the top of the current character.
                // With FontSize 20 and a top at y 40, it probes y 30, in the line above; snapping
                // picks the nearest character.
                currentPixel = new Point(_selectStartPixel, currentPixel.Y - KeyboardTextBox.FontSize / 2);
                _selectToIndex = this.KeyboardTextBox.GetCharacterIndexFromPoint(currentPixel, true);
            }

            if (_selectFromIndex <= _selectToIndex)
            {
                this.KeyboardTextBox.Select(_selectFromIndex, _selectToIndex - _selectFromIndex);
            }
            else
            {
                this.KeyboardTextBox.Select(_selectToIndex, _selectFromIndex - _selectToIndex);
            }
        }

        public void DownSelect()
        {
            // LineCount - 1 is the index of the last line, where moving down does nothing.
            if (this.KeyboardTextBox.GetLineIndexFromCharacterIndex(_selectToIndex) < this.KeyboardTextBox.LineCount - 1)
            {
                Point currentPixel = this.KeyboardTextBox.GetRectFromCharacterIndex(_selectToIndex).Location;

                if (_selectStartPixel == -1)
                    _selectStartPixel = currentPixel.X;

                // The probe point is 1.5 font sizes below the top of the current character, past
                // the current line. With FontSize 20 and a top at y 40, it probes y 70.
                currentPixel = new Point(_selectStartPixel, currentPixel.Y + KeyboardTextBox.FontSize * 1.5);
                _selectToIndex = this.KeyboardTextBox.GetCharacterIndexFromPoint(currentPixel, true);
            }

            if (_selectFromIndex <= _selectToIndex)
            {
                this.KeyboardTextBox.Select(_selectFromIndex, _selectToIndex - _selectFromIndex);
            }
            else
            {
                this.KeyboardTextBox.Select(_selectToIndex, _selectFromIndex - _selectToIndex);
            }
        }

        /// <summary>
        /// Flips the sign of the entered number. "-" becomes empty, an empty or blank value becomes
        /// "-", and a value near zero (for example "0") becomes "-". Any other number is negated
        /// and written out in the box's input-language culture, for example "3" becomes "-3".
        /// </summary>
        public void ToggleValuePositive()
        {
            bool doUpdateCaret = true;
            string currentInput = this.KeyboardTextBox.Text;

            //If the textbox contains a unit, we cut it away to do the calc
            var lowercasedInput = currentInput.ToLower();
            // The whole input is lowercased only when "db" is present, and the unit is not written
            // back: "3dB" becomes "-3".
            if (lowercasedInput.Contains("db"))
            {
                currentInput = lowercasedInput.Replace("db", string.Empty);
            }

            if (currentInput.Equals("-"))
            {
                // When input only contains a negative sign, we clear it to avoid direct calc
                // when inverting the positive value with a negative sign
                this.KeyboardTextBox.Text = "";
            }
            else if (string.IsNullOrWhiteSpace(currentInput))
            {
                // When input is empty, we want to show a negative float sign to indicate a default
                // negative value, when clicking the minus sign after opening the keyboard
                this.KeyboardTextBox.Text = "-";
            }
            else
            {
                //If the input cannot be interpreted as a number, it stays as it is

                if (!double.TryParse(currentInput, NumberStyles.Float | NumberStyles.AllowThousands, InputLanguageManager.GetInputLanguage(this.KeyboardTextBox), out double parsedInput))
                {
                    // Text that is not a number is left as it is, and the caret is left where it
                    // was.
                    doUpdateCaret = false;
                }
                else
                {
                    //Values close to zero are replaced by a lone negative sign
                    if (Math.Abs(parsedInput) < 0.0001)
                    {
                        this.KeyboardTextBox.Text = "-";
                    }
                    else
                    {
                        parsedInput *= -1;
                        this.KeyboardTextBox.Text = parsedInput.ToString(InputLanguageManager.GetInputLanguage(this.KeyboardTextBox));
                    }
                }
            }
            // After any rewrite of the text, the caret moves to the end so typing can continue.
            if (doUpdateCaret)
            {
                this.KeyboardTextBox.CaretIndex = this.KeyboardTextBox.Text.Length;
            }
        }

        public void ClearInputValue()
        {
            // This raises the TextChanged handler, so the cleared value also reaches the binding.
            this.KeyboardTextBox.Text = string.Empty;
        }

        public void CopyToClipboard()
        {
            // Copies only the selection in the text box, never the password box.
            this.KeyboardTextBox.Copy();
        }

        public void PasteFromClipboard()
        {
            // Paste is sent only to the box that is shown.
            if (this.PasswordTextBox.IsVisible)
                this.PasswordTextBox.Paste();
            else
                this.KeyboardTextBox.Paste();
        }

        public WpfCustomControls.PriroraTextBox GetKeyboardTextBox => this.KeyboardTextBox;

        private void KeyboardTextBox_Error(object sender, ValidationErrorEventArgs e) 
        {
            // The text turns red while the text box has a validation error and white otherwise.
            this.KeyboardTextBox.Foreground = Validation.GetHasError(GetKeyboardTextBox) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
        }
    }
}
