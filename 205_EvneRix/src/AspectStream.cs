using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.PerformLayout()
    /// </summary>
    internal static class AspectStream
    {
        internal static void ChangeLine(Control control)
        {
            control.PerformLayout();
        }
    }
}
