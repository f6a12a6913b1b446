using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: e.KeyChar
    /// </summary>
    internal static class ConfigEditor
    {
        internal static char ChangeLine(KeyPressEventArgs e)
        {
            return e.KeyChar;
        }
    }
}
