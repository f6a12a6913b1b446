using System.Drawing;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.Icon = icon
    /// </summary>
    internal static class ActivityOptions
    {
        internal static void ChangeLine(Form form, Icon icon)
        {
            form.Icon = icon;
        }
    }
}
