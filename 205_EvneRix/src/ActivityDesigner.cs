using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new ProgressBar()
    /// </summary>
    internal static class ActivityDesigner
    {
        internal static ProgressBar ChangeLine()
        {
            return new ProgressBar();
        }
    }
}
