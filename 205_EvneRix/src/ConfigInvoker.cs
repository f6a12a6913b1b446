using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new Label()
    /// </summary>
    internal static class ConfigInvoker
    {
        internal static Label ChangeLine()
        {
            return new Label();
        }
    }
}
