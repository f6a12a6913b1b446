using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Shift-style key whose CapsLockStatus decides whether lowercase or uppercase key names are
    /// sent. It inherits SendKey from CommonButton, so it also sends its own Key string.
    /// </summary>
    public class CapsLockButton : CommonButton
    {
        /// <summary>
        /// Starts lowercase; the value lives on this button instance and is not shared by other
        /// caps lock buttons.
        /// </summary>
        public static readonly DependencyProperty CapsLockStatusProperty =
            DependencyProperty.Register("CapsLockStatus", typeof(CapsLockState), typeof(CapsLockButton),
            new PropertyMetadata(CapsLockState.Lowercase));

        /// <summary>
        /// Overrides the default style key so that CapsLockButton gets its own theme style and not
        /// the CommonButton one.
        /// </summary>
        static CapsLockButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CapsLockButton),
              new FrameworkPropertyMetadata(typeof(CapsLockButton)));
        }

        /// <summary>
        /// This constructor creates an instance of the CapsLockButton type.
        /// </summary>
        public CapsLockButton()
            : base()
        {
        }

        /// <summary>
        /// This property controls the value of the CapsLock state.  This state is used to determine
        /// the key name (lowercase or uppercase names) that is send to the target when the key is pressed.
        /// </summary>
        public CapsLockState CapsLockStatus
        {
            get { return (CapsLockState)GetValue(CapsLockStatusProperty); }
            set { SetValue(CapsLockStatusProperty, value); }
        }
    }
}
