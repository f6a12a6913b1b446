using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new MD5CryptoServiceProvider()
    /// </summary>
    internal static class ActivatorSet
    {
        internal static MD5CryptoServiceProvider ChangeLine()
        {
            return new MD5CryptoServiceProvider();
        }
    }
}
