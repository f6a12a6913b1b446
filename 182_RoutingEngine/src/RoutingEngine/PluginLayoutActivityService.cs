/*
 * Supplies fixed destination-side results to the docking pane activity base class, an unknown
 * destination and insufficient destination permission, and hands resolution to
 * DeploymentFactoryActivityService.BuildMemory.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    internal class PluginLayoutActivityService : DockingPaneManagerActivityService
    {
        public PluginLayoutActivityService(IRoutingContext routingContext, HostID host) : base(routingContext, host)
        {
        }

        protected override Result GenerateMenuItemAndClonePane => Result.UnknownDestination;
        protected override Result ConnectRegistryAndClonePane => Result.InsufficientDestinationPermission;
        protected override Result ResolveControlAndClonePane(Domain domain, ClientValidator clientValidator)
        {
            // Passes FormatOutlineAndClonePane, the domain, the validator's permission and the
            // count of routes involving the target as a uint (zero when none), returning
            // BuildMemory's result unchanged.
            return DeploymentFactoryActivityService.BuildMemory(FormatOutlineAndClonePane,
                                                                domain,
                                                                clientValidator.Permission,
                                                                (uint)clientValidator.RoutesInvolvingTarget.Length);
        }
    }
}
