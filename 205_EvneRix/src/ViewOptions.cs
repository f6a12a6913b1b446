using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Application.Exit()
    /// </summary>
    internal static class ViewOptions
    {
        internal static void EditOutline()
        {
            Application.Exit();
        }
    }
}
