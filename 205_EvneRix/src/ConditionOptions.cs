using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new DESCryptoServiceProvider()
    /// </summary>
    internal static class ConditionOptions
    {
        internal static DESCryptoServiceProvider ChangeLine()
        {
            return new DESCryptoServiceProvider();
        }
    }
}
