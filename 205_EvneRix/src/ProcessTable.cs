using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.KeyPress += handler
    /// </summary>
    internal static class ProcessTable
    {
        internal static void ChangeLine(Control control, KeyPressEventHandler handler)
        {
            control.KeyPress += handler;
        }
    }
}
