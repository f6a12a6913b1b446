using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Anchor = anchor
    /// </summary>
    internal static class StoreSite
    {
        internal static void ChangeLine(Control control, AnchorStyles anchor)
        {
            control.Anchor = anchor;
        }
    }
}
