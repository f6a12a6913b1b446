using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.AutoScaleMode = autoScaleMode
    /// </summary>
    internal static class ViewConverter
    {
        internal static void ChangeLine(ContainerControl control, AutoScaleMode autoScaleMode)
        {
            control.AutoScaleMode = autoScaleMode;
        }
    }
}
