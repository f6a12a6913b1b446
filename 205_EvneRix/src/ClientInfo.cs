using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Application.ProductVersion
    /// </summary>
    internal static class ClientInfo
    {
        internal static string ChangeLine()
        {
            return Application.ProductVersion;
        }
    }
}
