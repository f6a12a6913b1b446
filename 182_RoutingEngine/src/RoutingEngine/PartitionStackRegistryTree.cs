/*
 * Resolves the source address to a domain and checks this client's permission on it, ending with
 * Ok once both checks pass. Unknown addresses end with UnknownSource, while a domain that is not
 * online only raises a warning trace. A response whose result fails the check against
 * cancelInitialized gives InsufficientSourcePermission.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class PartitionStackRegistryTree : TreeNodeLayoutRegistryTree
    {
        public PartitionStackRegistryTree(TeltanexFactoryRegistryTree owner,
            HostID hostId)
            : base(owner, hostId)
        { }

        protected override Result ListMemoryAndTestStream(Address address)
        {
            Domain source = HideVectorAndTestStream.NavigateSolution.Domains.GetDomain(address);

            // Returning here means no permission request is made for an address that does not
            // resolve to a domain.
            if (source == null)
            {
                HideVectorAndTestStream.urlList.TraceEvent(TraceEventType.Error, 0,
                    "'{0}' is unknown", address);
                return Result.UnknownSource;
            }

            // Only a warning is traced here, so the check still goes on for an offline source.
            if (source.NetStatus != NetworkStatus.Online)
            {
                HideVectorAndTestStream.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "'{0}' is not online", source);
            }
            
            ImageTreeRegistryTree response = HideVectorAndTestStream.DisconnectDialog.DisconnectDialog(
                new Address(ClientId), address);

            if (!AddinSettingsRegistryTree.ConnectWindow(response.Result, XmlFileListRegistryTree.cancelInitialized))
                return Result.InsufficientSourcePermission;

            Route[] routes = response.RoutesInvolvingTarget;

            // With no routes this second check against childUrl is skipped, and its outcome does
            // not change the Ok returned below.
            if (routes.Length > 0)
            {
                AddinSettingsRegistryTree.ConnectWindow(response.Result, XmlFileListRegistryTree.childUrl);
            }

            return Result.Ok;
        }
    }
}
