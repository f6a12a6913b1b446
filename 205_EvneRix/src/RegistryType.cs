using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.FormBorderStyle = formBorderStyle
    /// </summary>
    internal static class RegistryType
    {
        internal static void ChangeLine(Form form, FormBorderStyle formBorderStyle)
        {
            form.FormBorderStyle = formBorderStyle;
        }
    }
}
