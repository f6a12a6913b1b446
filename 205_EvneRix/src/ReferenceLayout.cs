using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Enabled = enabled
    /// </summary>
    internal static class ReferenceLayout
    {
        internal static void ChangeLine(Control control, bool enabled)
        {
            control.Enabled = enabled;
        }
    }
}
