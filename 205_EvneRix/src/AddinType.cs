using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: button.UseVisualStyleBackColor = useVisualStyleBackColor
    /// </summary>
    internal static class AddinType
    {
        internal static void ChangeLine(ButtonBase button, bool useVisualStyleBackColor)
        {
            button.UseVisualStyleBackColor = useVisualStyleBackColor;
        }
    }
}
