using System;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Click += handler
    /// </summary>
    internal static class PaneProvider
    {
        internal static void ChangeLine(Control control, EventHandler handler)
        {
            control.Click += handler;
        }
    }
}
