using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: progressBar.Value = value
    /// </summary>
    internal static class NetworkAttribute
    {
        internal static void ChangeLine(ProgressBar progressBar, int value)
        {
            progressBar.Value = value;
        }
    }
}
