using System.Drawing;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.AutoScaleDimensions = autoScaleDimensions
    /// </summary>
    internal static class PathSet
    {
        internal static void ChangeLine(ContainerControl control, SizeF autoScaleDimensions)
        {
            control.AutoScaleDimensions = autoScaleDimensions;
        }
    }
}
