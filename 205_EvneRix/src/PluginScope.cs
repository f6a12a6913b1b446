using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Application.Run(mainForm)
    /// </summary>
    internal static class PluginScope
    {
        internal static void EditOutline(Form mainForm)
        {
            Application.Run(mainForm);
        }
    }
}
