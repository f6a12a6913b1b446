/*
 * A keyboard key that carries lowercase and uppercase labels as dependency properties and, when
 * SendKey runs, types its current Content into the control that KeyboardWindow reports as the
 * input target. After each character is sent it calls CommonKeyboard.CancelShiftCallback. Both
 * labels start as empty strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
    public class AlphanumericButton : KeyboardButtonBase
    {
        public static readonly DependencyProperty LowercaseKeyProperty =
            DependencyProperty.Register("LowercaseKey", typeof(string), typeof(AlphanumericButton),
            new UIPropertyMetadata(String.Empty));

        public static readonly DependencyProperty UppercaseKeyProperty =
            DependencyProperty.Register("UppercaseKey", typeof(string), typeof(AlphanumericButton),
            new UIPropertyMetadata(String.Empty));

        /// <summary>
        /// Overriding the default style key makes WPF look up the style keyed to AlphanumericButton
        /// instead of the KeyboardButtonBase style.
        /// </summary>
        static AlphanumericButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlphanumericButton),
          new FrameworkPropertyMetadata(typeof(AlphanumericButton)));
        }

        public AlphanumericButton()
            : base()
        {
        }

        /// <summary>
        /// This string holds the name of the key when the key is in lowercase.
        /// </summary>
        public string LowercaseKey
        {
            get { return (string)GetValue(LowercaseKeyProperty); }
            set { SetValue(LowercaseKeyProperty, value); }
        }

        /// <summary>
        /// This string holds the name of the key when the key is in uppercase.
        /// </summary>
        public string UppercaseKey
        {
            get { return (string)GetValue(UppercaseKeyProperty); }
            set { SetValue(UppercaseKeyProperty, value); }
        }

        public override void SendKey()
        {
            Control target = KeyboardWindow.Instance.GetInputControl();
            
            if (target != null)
            {
                // The text sent is whatever Content holds at the moment of the press, not the
                // LowercaseKey or UppercaseKey value.
                string key = Content.ToString();
                SendKeys.Send(target, key);
                // This runs only inside the null check, so a press with no input control leaves
                // the shift state unchanged.
                CommonKeyboard.CancelShiftCallback();
            }
        }
    }
}
