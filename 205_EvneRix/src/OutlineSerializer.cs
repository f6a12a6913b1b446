using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Application.SetCompatibleTextRenderingDefault(defaultValue)
    /// </summary>
    internal static class OutlineSerializer
    {
        internal static void EditOutline(bool defaultValue)
        {
            Application.SetCompatibleTextRenderingDefault(defaultValue);
        }
    }
}
