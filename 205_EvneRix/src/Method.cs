using System;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.Shown += handler
    /// </summary>
    internal static class Method
    {
        internal static void ChangeLine(Form form, EventHandler handler)
        {
            form.Shown += handler;
        }
    }
}
