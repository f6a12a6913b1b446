using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.StartPosition = startPosition
    /// </summary>
    internal static class OptionsSet
    {
        internal static void ChangeLine(Form form, FormStartPosition startPosition)
        {
            form.StartPosition = startPosition;
        }
    }
}
