/*
 * Classifies a key event as Alt+F4, F10, Tab or an arrow key. Only KeyIsInvalid is public, and it
 * returns true if any one of these matches.
 */
using System.Windows.Input;

namespace PRIRORA.GUIUtils.HelperClasses
{
    public static class KeyPressedChecker
    {

        private static bool IsAltF4Pressed(KeyEventArgs e)
        {
            // WPF reports Alt combinations and F10 with Key set to System and the real key in
            // SystemKey, so both of these checks read SystemKey.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
                return true;
            return false;
        }

        private static bool IsF10Pressed(KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F10)
                return true;
            return false;
        }

        private static bool IsTabPressed(KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                return true;
            return false;
        }

        private static bool IsArrowPressed(KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                return true;
            return false;
        }

        public static bool KeyIsInvalid(KeyEventArgs e)
        {
            return IsAltF4Pressed(e) || IsF10Pressed(e) || IsTabPressed(e) || IsArrowPressed(e);
        }
    }
}
