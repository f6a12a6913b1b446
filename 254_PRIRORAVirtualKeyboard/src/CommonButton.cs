/*
 * A keyboard key with one fixed Key string. When SendKey runs, it types that string into the
 * control KeyboardWindow reports as the input target. Unlike AlphanumericButton, it sends Key
 * rather than Content and leaves the shift state alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
    public class CommonButton : KeyboardButtonBase
    {
        /// <summary>
        /// The default is an empty string, so a button whose Key is never set sends nothing.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string), typeof(CommonButton),
            new UIPropertyMetadata(String.Empty));

        static CommonButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CommonButton),
          new FrameworkPropertyMetadata(typeof(CommonButton)));
        }

        /// <summary>
        /// This constructor creates an instance of the CommonButton type.
        /// </summary>
        public CommonButton()
            : base()
        {
        }

        /// <summary>
        /// This string holds the name of the key.
        /// </summary>		
        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public override void SendKey()
        {
            Control target = KeyboardWindow.Instance.GetInputControl();

            // Both a missing target and a null or empty Key make the press do nothing, so SendKeys
            // is never called with empty text.
            if (target != null && !string.IsNullOrEmpty(Key))
            {
                SendKeys.Send(target, Key);
            }
        }
    }
}
