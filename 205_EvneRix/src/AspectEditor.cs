using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: controls.Add(control)
    /// </summary>
    internal static class AspectEditor
    {
        internal static void ChangeLine(Control.ControlCollection controls, Control control)
        {
            controls.Add(control);
        }
    }
}
