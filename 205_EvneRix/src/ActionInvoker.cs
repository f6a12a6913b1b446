using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Controls
    /// </summary>
    internal static class ActionInvoker
    {
        internal static Control.ControlCollection ChangeLine(Control control)
        {
            return control.Controls;
        }
    }
}
