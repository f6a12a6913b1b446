/*
 * Works out a status value for one address. An unknown domain yields idInstance at once. A known
 * domain, whether online or not, is searched from the Client address, and the returned flags
 * choose between nameLength and currentOptions.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class ActivatorServicePaneSite : EditorInfoPaneSite
    {
        public ActivatorServicePaneSite(TeltanexAttributePaneSite owner, HostID hostId, IEnumerable<Address> addresses)
            : base(hostId, owner)
        {
            DisableNode(addresses);
        }

        protected override SymbolFactoryPaneSite DisconnectServer(Address address)
        {
            var d = AttachContext.SelectAction.GetDomain(address);
            if (d == null)
            {
                AttachContext.dataMap.TraceEvent(TraceEventType.Information, 0, "'{0}' is unknown", address);
                return SymbolFactoryPaneSite.idInstance; // unknown
            }
            // An offline domain is only traced as a warning; the search below still runs for it.
            if (d.NetStatus != NetworkStatus.Online)
                AttachContext.dataMap.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", d);
            MenuItemTreePaneSite choices;
            PRIRORA.SolraLor.Permissions.Permission permission;
            Route[] bestRoutes;
            choices = AttachContext.EditPane.SearchServer(new Address(Client), address, out permission, out bestRoutes);
            // Only the sessionPosition flag of the search result decides between the two remaining
            // outcomes.
            if (!choices.HasFlag(MenuItemTreePaneSite.sessionPosition))
                return SymbolFactoryPaneSite.nameLength;
            return SymbolFactoryPaneSite.currentOptions;
        }
    }
}
