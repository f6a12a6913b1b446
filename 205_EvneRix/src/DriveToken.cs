using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Focus()
    /// </summary>
    internal static class DriveToken
    {
        internal static bool ChangeLine(Control control)
        {
            return control.Focus();
        }
    }
}
