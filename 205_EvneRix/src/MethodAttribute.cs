using System.Net;
using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: client.Encoding
    /// </summary>
    internal static class MethodAttribute
    {
        internal static Encoding ChangeLine(WebClient client)
        {
            return client.Encoding;
        }
    }
}
