/*
 * Resolves the destination address to a domain and checks this client's permission on it, then
 * hands the call to DeploymentLoaderRegistryTree. Unknown addresses end with UnknownDestination,
 * while a domain that is not online only raises a warning trace. A response whose result fails the
 * check against cancelInitialized gives InsufficientDestinationPermission.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class ComponentDesignerRegistryTree : TreeNodeLayoutRegistryTree
    {
        public ComponentDesignerRegistryTree(TeltanexFactoryRegistryTree owner,
            HostID hostId)
            : base(owner, hostId)
        { }

        protected override Result ListMemoryAndTestStream(Address address)
        {
            Domain destination = HideVectorAndTestStream.NavigateSolution.Domains.GetDomain(address);

            // Returning here means no permission request is made for an address that does not
            // resolve to a domain.
            if (destination == null)
            {
                HideVectorAndTestStream.urlList.TraceEvent(TraceEventType.Error, 0,
                    "'{0}' is unknown", address);
                return Result.UnknownDestination;
            }

            // Only a warning is traced here, so the request still goes on for an offline
            // destination.
            if (destination.NetStatus != NetworkStatus.Online)
            {
                HideVectorAndTestStream.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "'{0}' is not online", destination);
            }

            ImageTreeRegistryTree response = HideVectorAndTestStream.DisconnectDialog.DisconnectDialog(
                new Address(ClientId), address);

            if (!AddinSettingsRegistryTree.ConnectWindow(response.Result, XmlFileListRegistryTree.cancelInitialized))
                return Result.InsufficientDestinationPermission;
            
            // Length is never negative, so the uint cast keeps the count: three routes involving
            // the target pass 3.
            return DeploymentLoaderRegistryTree.ConnectWindow(
                HideVectorAndTestStream, destination, response.Permission,
                (uint)response.RoutesInvolvingTarget.Length);
        }
    }
}
