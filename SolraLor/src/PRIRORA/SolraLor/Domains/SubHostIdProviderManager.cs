using System;
using System.Collections.Generic;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// The sub-host id providers of this node, by name (without regard to case).
    /// </summary>
    public static class SubHostIdProviderManager
    {
        private static readonly Dictionary<string, SubHostIdProvider> s_providers =
            new Dictionary<string, SubHostIdProvider>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Makes the provider known under its name, in place of one of the same name.
        /// </summary>
        public static void Register(SubHostIdProvider provider)
        {
            lock (s_providers)
            {
                s_providers[provider.Name] = provider;
            }
        }

        /// <summary>
        /// The provider of the name, or null.
        /// </summary>
        public static SubHostIdProvider GetProvider(string name)
        {
            lock (s_providers)
            {
                SubHostIdProvider provider;
                return name != null && s_providers.TryGetValue(name, out provider) ? provider : null;
            }
        }
    }
}
