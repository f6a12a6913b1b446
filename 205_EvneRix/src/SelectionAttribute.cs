using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: textBox.UseSystemPasswordChar = useSystemPasswordChar
    /// </summary>
    internal static class SelectionAttribute
    {
        internal static void ChangeLine(TextBox textBox, bool useSystemPasswordChar)
        {
            textBox.UseSystemPasswordChar = useSystemPasswordChar;
        }
    }
}
