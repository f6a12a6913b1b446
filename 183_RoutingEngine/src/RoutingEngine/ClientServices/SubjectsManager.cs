/*
 * Converts a domain and its already converted children into a RoutingQueryResult. It fills in
 * flags for collapsing, visibility, locality, completeness and restriction, then publishes each
 * result before returning it. It also decides whether a domain has room for connections, which
 * SubjectDomainMapStatic uses for the huge-unit prefix.
 */
namespace RoutingEngine.ClientServices {
    using System.Collections.Generic;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;

    internal static class SubjectsManager {
        /// <summary>
        /// This is a global switch: while it is true, ConvertToQueryResult marks no result as
        /// collapsible.
        /// </summary>
        public static bool ExcludeElementCollapse = false;

        /// <summary>
        /// Compared against the domain name using the default case-sensitive string comparison.
        /// </summary>
        private static readonly HashSet<string> InterfaceTypes = new HashSet<string>(new[] {
            "Audio",
            "Gpi",
            "Input",
            "Output"
        });

        internal static RoutingQueryResult ConvertToQueryResult(this Domain domain, List<RoutingQueryResult> children) {
            PriroraAssert.Assert(domain != null, "domain != null");

            var classification = (domain as Host)?.Classification.Name;
            var ioDomain = domain as Io;
            var formatName = ioDomain?.GetFormatName();
            var cachingDomain = domain as IHasSubDomains;
            var netManager = NetManager.Instance;
            // Domains that are not IHasSubDomains get a Linear arrangement.
            var arrangement = cachingDomain?.ArrangementOfSubDomains ?? PRIRORA.NetworkTypes.IODevice.Arrangement.Linear;
            var result = new RoutingQueryResult {
                Address = domain.Address,
                DisplayName = domain.Name,
                IsOnline = domain.NetStatus == NetworkStatus.Online,
                Classification = classification,
                FormatName = formatName,
                IoStyle = domain.Address.IOStyle
            };
            result.IsCollapsible = !ExcludeElementCollapse && domain.MyIsCollapisble();
            result.IsHidden = !domain.IsConnected;
            result.ArrangementOfNested = arrangement;
            result.Nested = children;
            result.IsWithinLocalHost = domain.Address.HostID == netManager.LocalId;
            // Completeness is built from the children's IsComplete values, so the children must be
            // converted first.
            result.IsComplete = domain.IsCompleteForPopup(children);
            result.IsRestricted = netManager.AllowedDevicesDatabase.IsAddressRestricted(domain.Address);

            PageFactoryActivityQueue.PublishDeployment(result);
            return result;
        }

        internal static bool MyIsCollapisble(this Domain domain) {
            PriroraAssert.Assert(domain != null, "domain != null");
            return domain.Address.QualifiedTo == DomainField.Unit || InterfaceTypes.Contains(domain.Name);
        }

        private static bool IsCompleteForPopup(
            this Domain domain, List<RoutingQueryResult> children) {
            PriroraAssert.Assert(domain != null, "domain != null");
            // A domain whose HostID differs from the logical ID counts as complete. A local domain
            // is complete when all its children are, or, if it has no children, when it has an
            // alias.
            if (domain.Address.HostID != NetManager.Instance.LogicalId)
                return true;

            if (children?.Count > 0)
                return children.All(el => el.IsComplete);

            return domain.Aliasing != AliasingConfiguration.NoAlias;
        }

        /// <summary>
        /// The connection-point count is SummingCount when the domain sums signals, and zero
        /// otherwise, so a domain that does not sum signals always qualifies. With SummingCount 2,
        /// it qualifies once GetRoutedAddresses returns at least two addresses. A null result
        /// counts as zero.
        /// </summary>
        internal static bool IsPlaceForConnect(this Domain domain) {
            uint connectionPoints = 0;
            var sumsSignals = domain as ISumsSignals;
            if (sumsSignals != null) {
                connectionPoints = sumsSignals.SummingCount;
            }

            return (RouteDatabase.Instance.GetRoutedAddresses(domain.Address)?.Length ?? 0) >= connectionPoints;
        }
    }
}
