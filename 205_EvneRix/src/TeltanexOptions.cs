using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: form.MaximizeBox = maximizeBox
    /// </summary>
    internal static class TeltanexOptions
    {
        internal static void ChangeLine(Form form, bool maximizeBox)
        {
            form.MaximizeBox = maximizeBox;
        }
    }
}
