using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.MinimizeBox = minimizeBox
    /// </summary>
    internal static class EmulatorOptions
    {
        internal static void ChangeLine(Form form, bool minimizeBox)
        {
            form.MinimizeBox = minimizeBox;
        }
    }
}
