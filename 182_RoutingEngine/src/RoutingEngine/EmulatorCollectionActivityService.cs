/*
 * Supplies fixed source-side results to the docking pane activity base class, an unknown source
 * and insufficient source permission, plus a resolution step that ends in Ok.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    internal class EmulatorCollectionActivityService : DockingPaneManagerActivityService
    {
        public EmulatorCollectionActivityService(IRoutingContext routingContext, HostID host) : base(routingContext, host)
        {
        }

        protected override Result GenerateMenuItemAndClonePane => Result.UnknownSource;
        protected override Result ConnectRegistryAndClonePane => Result.InsufficientSourcePermission;
        /// <summary>
        /// Returns Ok for every domain and validator, whether or not any routes involve the target.
        /// </summary>
        protected override Result ResolveControlAndClonePane(Domain domain, ClientValidator clientValidator)
        {
            if (clientValidator.RoutesInvolvingTarget.Length != 0)
            {
                clientValidator.Result.HasBitFlag(ValidationCodes.Exclusive);
            }

            return Result.Ok;
        }
    }
}
