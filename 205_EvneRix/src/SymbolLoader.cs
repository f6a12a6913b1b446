using System.Drawing;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.ClientSize = clientSize
    /// </summary>
    internal static class SymbolLoader
    {
        internal static void ChangeLine(Form form, Size clientSize)
        {
            form.ClientSize = clientSize;
        }
    }
}
