using System.Net;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new WebClient()
    /// </summary>
    internal static class FunctionProvider
    {
        internal static WebClient ChangeLine()
        {
            return new WebClient();
        }
    }
}
