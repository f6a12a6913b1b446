using System.Drawing;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Location = location
    /// </summary>
    internal static class ConfigType
    {
        internal static void ChangeLine(Control control, Point location)
        {
            control.Location = location;
        }
    }
}
