using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: textBox.MaxLength = maxLength
    /// </summary>
    internal static class EditorEditor
    {
        internal static void ChangeLine(TextBoxBase textBox, int maxLength)
        {
            textBox.MaxLength = maxLength;
        }
    }
}
