/*
 * Resolves a SubHost for every SubHostID in the current product against the local host and
 * registers them as domains. It then reorders the local host's sub-hosts by name. Everything is
 * built once, on first use of Instance. Lookups by SubHostID, or by regularity through the
 * interface, read the resulting dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
    public sealed class SubHostLookup : ILooksUpSubHost
    {
        /// <summary>
        /// Lazy with its default constructor builds the instance thread-safely, on first access,
        /// through the public parameterless constructor.
        /// </summary>
        private static readonly Lazy<SubHostLookup> lazy = new Lazy<SubHostLookup>();

        private readonly Dictionary<SubHostID, SubHost> subHosts;
        private readonly DomainsManager domainsManager;

        public SubHostLookup()
        {
            this.domainsManager = CoreComponentsImporter.DomainsManager;
            Host localHostDomain = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost;
            // Sub-hosts must be resolved before they can be registered.
            this.subHosts = ResolveSubHosts(localHostDomain);
            Domain[] domains = this.subHosts.Values.Cast<Domain>().ToArray();
            this.DomainsManager.Register(domains);
            // The host is read back from the domains manager and cast, so a non-Host domain at
            // that address throws InvalidCastException.
            Host host = (Host)this.DomainsManager.GetDomain(localHostDomain.Address);

            host.ReOrderSubHosts(OrderSubHostsByName);
        }

        public static SubHostLookup Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private static Dictionary<SubHostID, SubHost> ResolveSubHosts(Host localHostDomain)
        {
            PriroraAssert.Assert(localHostDomain != null, "localHostDomain is null.");
            using (global::ConsoleIO.LineResolver lineResolver = new global::ConsoleIO.LineResolver(localHostDomain))
            {
                // ToDictionary consumes the whole Select inside the using block, so every sub-host
                // is resolved before the resolver is disposed. A repeated Index throws.
                return SubHostIdExtensions.AllInCurrentProduct.Select(lineResolver.ResolveContextAndAddCommand).ToDictionary(subHost => (SubHostID)subHost.Index, subHost => subHost);
            }
        }

        private static Dictionary<Int32, SubHost> OrderSubHostsByName(Dictionary<Int32, SubHost> subHosts)
        {
            PriroraAssert.Assert(subHosts != null, "subHosts is null.");

            // An empty dictionary is returned as is; otherwise the pairs are copied into a new
            // dictionary in name order.
            return subHosts.Any()
                ? subHosts
                        .OrderBy(subHost => subHost.Value.Name)
                        .ToDictionary(subHost => subHost.Key, subHost => subHost.Value)
                : subHosts;
        }

        public DomainsManager DomainsManager
        {
            get { return this.domainsManager; }
        }

        public SubHost GetSubHost(SubHostID subHostId)
        {
            SubHost subHost;
            // A miss triggers the assertion failure; if that returns, subHost is still null and
            // null is returned.
            if (!this.subHosts.TryGetValue(subHostId, out subHost))
            {
                PriroraAssert.Fail("We should have a SubHost for every possible SubHostId.");
            }
            return subHost;
        }

        /// <summary>
        /// Maps the regularity to its SubHostID, then uses the same lookup and assertion.
        /// </summary>
        SubHost ILooksUpSubHost.LookupSubHost(AssignerRegularity regularity)
        {
            return GetSubHost(regularity.ToSubHostId());
        }
    }
}
