/*
 * Turns a Domain, together with query results already built for its nested domains, into a
 * RoutingQueryResult. Flags come from the domain, its host record, NetManager and the
 * allowed-devices database. Completeness is checked recursively through the nested results. The
 * finished result is passed to ComponentProviderOutlineAttribute as a last step. OpenCondition
 * decides whether a domain has enough routed addresses and is used elsewhere to test routing
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal static class ComponentLayoutOutlineAttribute
    {
        /// <summary>
        /// Global switch: while true, every result built here reports IsCollapsible as false,
        /// whatever AttachWindow says.
        /// </summary>
        public static bool lockCache = false;
        private static readonly HashSet<string> collapsibleNames = new HashSet<string>
            {
                "Audio",
                "Gpi",
                "Input",
                "Output"
            };

        internal static RoutingQueryResult ShowNetwork(this Domain domain, List<RoutingQueryResult> nested)
        {
            PriroraAssert.Assert(domain != null, "domain != null");

            var classification = (domain as Host)?.Classification.Name;
            var formatName = (domain as Io)?.GetFormatName();
            var hasSubDomain = (domain as IHasSubDomains);
            var netManager = NetManager.Instance;
            RoutingQueryResult rslt = new RoutingQueryResult
            {
                Address = domain.Address,
                Classification = classification,
                FormatName = formatName,
                IoStyle = domain.Address.IOStyle,
                DisplayName = domain.Name,
                IsOnline = domain.NetStatus == NetworkStatus.Online,
            };
            rslt.IsCollapsible = !lockCache && domain.AttachWindow();
            rslt.IsHidden = !domain.IsConnected;
            rslt.ArrangementOfNested = hasSubDomain?.ArrangementOfSubDomains ?? default;
            rslt.Nested = nested;
            rslt.IsRecorder = IsRecorderHost(domain.Address.HostID);
            rslt.IsWithinLocalHost = domain.Address.HostID == netManager.LocalId;
            // Relies on each nested result's IsComplete already being set, which ShowNetwork does
            // before it returns each result.
            rslt.IsComplete = domain.IsDomainComplete(nested);
            rslt.IsRestricted = netManager.AllowedDevicesDatabase.IsAddressRestricted(domain.Address);
            // Called only after every field is filled, so the provider sees the final result.
            ComponentProviderOutlineAttribute.SearchActivity(rslt);
            return rslt;
        }

        internal static bool AttachWindow(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // A domain is collapsible if its address is qualified to sub-domain level, or if its
            // name exactly matches one of the fixed names above.
            return (domain.Address.QualifiedTo == DomainField.SubDomain) || collapsibleNames.Contains(domain.Name);
        }

        private static bool IsRecorderHost(HostID hostId)
        {
            // The match is a case-sensitive substring test on the host's classification name.
            return NetManager.Instance.Hosts.GetHostById(hostId).Classification.Name.Contains("Recorder");
        }

        private static bool IsDomainComplete(this Domain domain, List<RoutingQueryResult> nested)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // Only domains on the logical host are checked; any domain on another host counts as
            // complete.
            if (domain.Address.HostID != NetManager.Instance.LogicalId) { return true; }
            // A leaf counts as complete when it has any aliasing configured. A null list and an
            // empty list are treated the same.
            if ((nested?.Count ?? 0) <= 0) { return domain.Aliasing != AliasingConfiguration.NoAlias; }
            return ComponentStreamOutlineAttribute.ReplacePage<RoutingQueryResult>(nested, result => result.IsComplete);
        }

        internal static bool OpenCondition(this Domain domain)
        {
            // Domains that do not sum signals need zero routed addresses, so they always pass; a
            // missing routed-address array also counts as zero.
            uint routedAddress = 0;
            if (domain is ISumsSignals sign) { routedAddress = sign.SummingCount; }

            // Example: a summing domain with SummingCount 2 and one routed address gives 1 >= 2,
            // which is false; with two or more it is true.
            return (RouteDatabase.Instance.GetRoutedAddresses(domain.Address)?.Length ?? 0) >= routedAddress;
        }
    }
}
