using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Visible = visible
    /// </summary>
    internal static class ConfigDesigner
    {
        internal static void ChangeLine(Control control, bool visible)
        {
            control.Visible = visible;
        }
    }
}
