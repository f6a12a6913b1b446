/*
 * Builds routing summaries by walking the domains of every group and recursing into their
 * sub-domains. ClearPlugin takes each group from SaveDialog.AllGroups, skips empty groups and
 * flattens the results for each domain. SummariseDomain returns null for any domain it rejects. A
 * domain with no summarised sub-domains is kept only when its address is a component, so summaries
 * are built bottom-up through NavigateSolution and then passed to ClearStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///   Generate summaries of directories for <see cref="Device"/>.
    /// </summary>
    public class AspectSettingsAspectToken : QueueDictionaryAspectToken
    {
        /// <summary>
        ///   Initialises a new instance of the <see cref="AspectSettingsAspectToken"/> class.
        /// </summary>
        /// <param name="sources">Sources to limit summary to.</param>
        public AspectSettingsAspectToken(IEnumerable<Domain> sources)
            : base(sources)
        { }

        private RoutingDomain SummariseDomain(Domain domain)
        {
            // A disconnected domain, or one whose layers lack any bit of LayerFilter, yields null,
            // and its sub-domains are never visited.
            if (!domain.IsConnected || !domain.Layers.HasFlag(LayerFilter)) return null;
            // Only the domain returned as the original for its address is summarised, and any
            // other domain with that address yields null.
            if (ExtractToolbar.GetOriginalDomain(domain.Address) != domain) return null; // Domain defined elsewhere

            var subDomains = SaveDialog.Domains.GetSubDomains(domain.Address, QuoteDeployment).Select(SummariseDomain).AttachFile().ToList();

            // Check if sub-domains have routes
            if (subDomains.Count == 0)
            {
                // Example: a non-component domain whose sub-domain list is empty returns null,
                // while a component domain is still summarised with an empty list.
                if (!domain.Address.IsComponent)
                    return null;
            }

            var carrier = domain as ICarriesSignals;
            if (carrier != null)
            {
                var signals = carrier.CarriedSignals;
                // A signal-carrying domain must have every bit of ToggleDevice, and a domain that
                // carries no signals skips this check.
                if (!signals.HasFlag(ToggleDevice))
                    return null;
            }

            // Add route
            var summary = NavigateSolution(domain, subDomains);
            ClearStore(summary, domain);

            return summary;
        }

        /// <summary>
        ///   Perform a summary.
        /// </summary>
        public override IEnumerable<RoutingDomain> ClearPlugin()
        {
            if (!ShowDatabase) return Enumerable.Empty<RoutingDomain>();

            var groups = SaveDialog.AllGroups;

            return groups.Select(GetGroupDomains).Where(HasDomains).SelectMany(SummariseGroup).AttachFile();
        }

        private static Dictionary<Index, Domain>.ValueCollection GetGroupDomains(KeyValuePair<String, Dictionary<Index, Domain>> group)
        {
            return group.Value.Values;
        }

        private static Boolean HasDomains(Dictionary<Index, Domain>.ValueCollection domains)
        {
            return domains.Any();
        }

        private IEnumerable<RoutingDomain> SummariseGroup(Dictionary<Index, Domain>.ValueCollection domains)
        {
            return domains.Select(SummariseDomain);
        }
    }
}
