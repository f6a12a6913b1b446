using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Text
    /// </summary>
    internal static class BookmarkInvoker
    {
        internal static string ChangeLine(Control control)
        {
            return control.Text;
        }
    }
}
