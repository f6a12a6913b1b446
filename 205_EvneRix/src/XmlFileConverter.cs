using System.Net;
using System.Net.Security;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: ServicePointManager.ServerCertificateValidationCallback = callback
    /// </summary>
    internal static class XmlFileConverter
    {
        internal static void ChangeLine(RemoteCertificateValidationCallback callback)
        {
            ServicePointManager.ServerCertificateValidationCallback = callback;
        }
    }
}
