using System.Net;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: client.BaseAddress = baseAddress
    /// </summary>
    internal static class TeltanexSite
    {
        internal static void ChangeLine(WebClient client, string baseAddress)
        {
            client.BaseAddress = baseAddress;
        }
    }
}
