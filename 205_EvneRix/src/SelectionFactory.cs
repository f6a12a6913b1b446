using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: MessageBox.Show(text, caption, buttons, icon)
    /// </summary>
    internal static class SelectionFactory
    {
        internal static DialogResult ChangeLine(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
