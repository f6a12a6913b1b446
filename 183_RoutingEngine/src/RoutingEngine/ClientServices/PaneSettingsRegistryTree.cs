/*
 * Builds RoutingQueryResult tree nodes for query replies. One overload turns a symbol set into a
 * fixed-shape group node, and the other maps a domain's address, name, status and layout onto a
 * node; each sets the given child list as Nested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    using SolraLor;
    using SolraLor.Domains;
    using NetworkTypes;
    using Routing.Remote.Querying;

    public static class PaneSettingsRegistryTree
    {
        /// <summary>
        /// Names treated as collapsible at any address level; TestStream matches them exactly and
        /// case-sensitively.
        /// </summary>
        private static readonly String[] urlList = new[] { "Audio", "Gpi", "Input", "Output" };

        public static RoutingQueryResult DetachBookmark(this SymbolSetRegistryTree urlList, List<RoutingQueryResult> cancelInitialized)
        {
            return new RoutingQueryResult
            {
                Address = Address.FullyMasked,
                DisplayName = urlList.DetachBookmark,
                IoStyle = RoutingAssignerArgs.IoStyle.Unknown,
                IsOnline = true,
                IsCollapsible = true,
                IsHidden = false,
                Arrangement = IODevice.Arrangement.SplitVer,
                Nested = cancelInitialized
            };
        }

        public static RoutingQueryResult DetachBookmark(this Domain urlList, List<RoutingQueryResult> cancelInitialized)
        {
            // FormatName is set only for Io domains and Arrangement only for domains with
            // sub-domains; the others get null and Uninitialized.
            var urlID = urlList is Io ? ((Io)urlList).GetFormatName() : null;
            var cancelInitialized2 = urlList as IHasSubDomains;

            return new RoutingQueryResult
            {
                Address = urlList.Address,
                FormatName = urlID,
                IoStyle = urlList.Address.IOStyle,
                DisplayName = urlList.Name,
                IsOnline = urlList.NetStatus == NetworkStatus.Online,
                IsCollapsible = TestStream(urlList),
                IsHidden = !urlList.IsConnected,
                Arrangement = cancelInitialized2 != null ? cancelInitialized2.ArrangementOfSubDomains : IODevice.Arrangement.Uninitialized,
                Nested = cancelInitialized
            };
        }

        private static Boolean TestStream(this Domain urlList)
        {
            // The class prefix is needed because the field shares the parameter's name. Example: a
            // domain named Input is always collapsible, while one named input is collapsible only
            // when its address is qualified to the Domain level.
            return urlList.Address.QualifiedTo == DomainField.Domain || PaneSettingsRegistryTree.urlList.Contains(urlList.Name);
        }
    }
}
