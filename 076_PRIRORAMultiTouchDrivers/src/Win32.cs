using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// The Windows calls the touch driver makes: the window under a screen point, the process that
    /// owns a window, and this process's id.
    /// </summary>
    internal static class Win32
    {
        public static uint GetCurrentProcessId()
        {
            return (uint)Process.GetCurrentProcess().Id;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(TagPoint point);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    }
}
