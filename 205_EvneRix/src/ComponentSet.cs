using System.Net;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: WebUtility.UrlEncode(value)
    /// </summary>
    internal static class ComponentSet
    {
        internal static string ChangeLine(string value)
        {
            return WebUtility.UrlEncode(value);
        }
    }
}
