using System.Windows;
using System.Windows.Input;

namespace VirtualKeyboard
{
    /// <summary>
    /// The keyboard device that keys sent with modifiers are raised on: it reports the modifier keys
    /// it is given as held down, whatever the real keyboard holds.
    /// </summary>
    internal sealed class SyntheticKeyboardDevice : KeyboardDevice
    {
        private static SyntheticKeyboardDevice s_device;

        private SyntheticKeyboardDevice(InputManager inputManager)
            : base(inputManager)
        {
        }

        /// <summary>
        /// The one device, made on first use with the current input manager.
        /// </summary>
        public static SyntheticKeyboardDevice Instance
        {
            get { return s_device ?? (s_device = new SyntheticKeyboardDevice(InputManager.Current)); }
        }

        public new ModifierKeys Modifiers { get; set; }

        protected override KeyStates GetKeyStatesFromSystem(Key key)
        {
            ModifierKeys modifier;
            switch (key)
            {
                case Key.LeftShift:
                case Key.RightShift:
                    modifier = ModifierKeys.Shift;
                    break;
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    modifier = ModifierKeys.Control;
                    break;
                case Key.LeftAlt:
                case Key.RightAlt:
                    modifier = ModifierKeys.Alt;
                    break;
                case Key.LWin:
                case Key.RWin:
                    modifier = ModifierKeys.Windows;
                    break;
                default:
                    return KeyStates.None;
            }

            return (Modifiers & modifier) != 0 ? KeyStates.Down : KeyStates.None;
        }
    }
}
