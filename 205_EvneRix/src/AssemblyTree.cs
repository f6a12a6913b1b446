using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.SuspendLayout()
    /// </summary>
    internal static class AssemblyTree
    {
        internal static void ChangeLine(Control control)
        {
            control.SuspendLayout();
        }
    }
}
