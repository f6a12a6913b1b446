/*
 * Specializes the context-stack directory manager for the destination side. It reports
 * UnknownDestination and InsufficientDestinationPermission, and it hands its domain hook to
 * StoreFactoryDirectoryManager.AttachComponent, whose result it returns unchanged.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
namespace PRIRORA.RoutingEngine
{
    class NodeInfoDirectoryManager : ContextStackDirectoryManager
    {
        public NodeInfoDirectoryManager(Router captionID, HostID firstAddress) : base(captionID, firstAddress) { }
        protected override Result IncreaseIconAndReplaceDomain { get { return Result.UnknownDestination; } }
        protected override Result ProcessNetworkAndReplaceDomain { get { return Result.InsufficientDestinationPermission; } }

        protected override Result HideSymbolAndReplaceDomain(Domain captionID, ClientValidator firstAddress)
        {
            // The route count is the length of the validator's RoutesInvolvingTarget array cast to
            // uint, so an empty array passes 0 to AttachComponent along with the validator's
            // permission.
            return StoreFactoryDirectoryManager.AttachComponent(Router, captionID, firstAddress.Permission, (uint)firstAddress.RoutesInvolvingTarget.Length);
        }
    }
}
