/*
 * Reports whether a WPF key event is one that live view must not handle: Alt+F4, F10, Tab or an
 * arrow key.
 */
namespace PRIRORA.FrontPanel.Shared.Helper
{
    using System.Windows.Input;

    public static class KeyPressedChecker
    {
        /// <summary>
        /// WPF reports Alt chords as Key.System and puts the actual key in SystemKey, so both
        /// fields are checked.
        /// </summary>
        private static bool IsAltF4(KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// F10 on its own also arrives as Key.System, since it activates menu access.
        /// </summary>
        private static bool IsSystemF10(KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F10)
            {
                return true;
            }

            return false;
        }

        private static bool IsTab(KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                return true;
            }

            return false;
        }

        private static bool IsArrowKey(KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if any of the four checks match. Other keys, including Alt with other
        /// letters, are not rejected here.
        /// </summary>
        public static bool KeyIsInvalidForLiveView(KeyEventArgs e)
        {
            return IsAltF4(e) || IsSystemF10(e) || IsTab(e) || IsArrowKey(e);
        }
    }
}
