using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.ResumeLayout(performLayout)
    /// </summary>
    internal static class FormHelper
    {
        internal static void ChangeLine(Control control, bool performLayout)
        {
            control.ResumeLayout(performLayout);
        }
    }
}
