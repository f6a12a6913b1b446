using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: label.AutoSize = autoSize
    /// </summary>
    internal static class ResourceContext
    {
        internal static void ChangeLine(Label label, bool autoSize)
        {
            label.AutoSize = autoSize;
        }
    }
}
