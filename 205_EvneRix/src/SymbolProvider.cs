using System.Drawing;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Size = size
    /// </summary>
    internal static class SymbolProvider
    {
        internal static void ChangeLine(Control control, Size size)
        {
            control.Size = size;
        }
    }
}
