using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Domains;

namespace SolraLor.Remote
{
    using Domains = PRIRORA.SolraLor.Domains;

    /// <summary>Provides extension methods for <see cref="IQueriesDomains"/>.</summary>
    public static class WindowDesignerRegistryTree
    {
        /// <summary>Gets a <see cref="Domains.Domain"/> for a specified <see cref="Address"/>.</summary>
        /// <param name="urlList">The <see cref="IQueriesDomains"/>.</param>
        /// <param name="cancelInitialized">The <see cref="Address"/>.</param>
        /// <returns>The <see cref="Domains.Domain"/> or <c>null</c>.</returns>
        public static Domains.Domain ConnectWindow(this IQueriesDomains urlList, Address cancelInitialized)
        {
            // The remote lookup may return no container; that case gives null instead of reading
            // Domain from a null reference.
            DomainSerializationContainer l = urlList.GetDomainByAddress(cancelInitialized);
            if (l is null)
            {
                return null;
            }
            return l.Domain;
        }
    }
}
