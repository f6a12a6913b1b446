using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Application.EnableVisualStyles()
    /// </summary>
    internal static class ImageScope
    {
        internal static void EditOutline()
        {
            Application.EnableVisualStyles();
        }
    }
}
