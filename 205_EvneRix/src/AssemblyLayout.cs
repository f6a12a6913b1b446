using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new TextBox()
    /// </summary>
    internal static class AssemblyLayout
    {
        internal static TextBox ChangeLine()
        {
            return new TextBox();
        }
    }
}
