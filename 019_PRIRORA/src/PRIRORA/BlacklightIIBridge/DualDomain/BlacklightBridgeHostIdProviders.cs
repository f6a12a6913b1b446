/*
 * A lazily built singleton holding one host-id provider per port known to the name provider. All
 * providers share the DomainsManager from CoreComponentsImporter. Lookup by port returns the
 * provider, or null for an unknown port. The bulk getter returns a new dictionary: callers cannot
 * change the map, but they share the provider instances.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public class BlacklightBridgeHostIdProviders
    {
        private readonly Dictionary<int, BlacklightBridgeHostIdProvider> portNumerToIdProvidersMap;

        private BlacklightBridgeHostIdProviders()
        {
            DomainsManager domainsManager = CoreComponentsImporter.DomainsManager;
            portNumerToIdProvidersMap = new Dictionary<int, BlacklightBridgeHostIdProvider>();

            // Only the keys of the name dictionary are used; each provider reads its own name
            // later through GetDeviceName.
            portNumerToIdProvidersMap = BlacklightBridgeDeviceNameProvider.GetAllDeviceNamesByPort().ToDictionary(nameToPortNumber => nameToPortNumber.Key,
                                         nameToPortNumber => new BlacklightBridgeHostIdProvider(nameToPortNumber.Key, domainsManager));
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so the first Instance access builds
        /// every provider, and each immediately subscribes and resolves its host id.
        /// </summary>
        private static readonly Lazy<BlacklightBridgeHostIdProviders> lazy = new Lazy<BlacklightBridgeHostIdProviders>(() => new BlacklightBridgeHostIdProviders());
        public static BlacklightBridgeHostIdProviders Instance { get { return lazy.Value; } }

        public Dictionary<int, BlacklightBridgeHostIdProvider> GetAllHostIdProvidersByPort()
        {
            return portNumerToIdProvidersMap.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        public BlacklightBridgeHostIdProvider GetBlacklightBridgeHostIdProviderByPort(int port)
        {
            BlacklightBridgeHostIdProvider blacklightBridgeHostIdProvider;

            if (portNumerToIdProvidersMap.TryGetValue(port, out blacklightBridgeHostIdProvider))
            {
                return blacklightBridgeHostIdProvider;
            }

            return null;
        }
    }
}
