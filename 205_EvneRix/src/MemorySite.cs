using System.Net;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: client.DownloadString(address)
    /// </summary>
    internal static class MemorySite
    {
        internal static string ChangeLine(WebClient client, string address)
        {
            return client.DownloadString(address);
        }
    }
}
