using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: textBox.Clear()
    /// </summary>
    internal static class PaneSettings
    {
        internal static void ChangeLine(TextBoxBase textBox)
        {
            textBox.Clear();
        }
    }
}
