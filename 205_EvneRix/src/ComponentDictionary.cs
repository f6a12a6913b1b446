using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.TabIndex = tabIndex
    /// </summary>
    internal static class ComponentDictionary
    {
        internal static void ChangeLine(Control control, int tabIndex)
        {
            control.TabIndex = tabIndex;
        }
    }
}
