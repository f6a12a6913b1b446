/*
 * Supplies the base condition check with destination-specific outcomes, UnknownDestination and
 * InsufficientDestinationPermission, through two overridden properties. The check itself is handed
 * to LineAttributeConditionInfo.ProcessPlugin, together with the validator's permission and the
 * number of routes that involve the target.
 */
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    class ControlDictionaryConditionInfo : PRIRORA.RoutingEngine.Infos.DeviceDesignerConditionInfo
    {
        // PRAGMA MARK - Construction
        public ControlDictionaryConditionInfo(PRIRORA.RoutingEngine.IRoutingContext activeManager, PRIRORA.SolraLor.HostID wrapperSet) : base(activeManager, wrapperSet) { }

        // PRAGMA MARK - Outcomes
        protected override PRIRORA.RoutingEngine.Result UnregisterQueueAndDisconnectNetwork
        {
            get
            {
                return PRIRORA.RoutingEngine.Result.UnknownDestination;
            }
        }

        protected override PRIRORA.RoutingEngine.Result DeployPathAndDisconnectNetwork
        {
            get
            {
                return PRIRORA.RoutingEngine.Result.InsufficientDestinationPermission;
            }
        }

        // PRAGMA MARK - PRIRORA.RoutingEngine.Infos.DeviceDesignerConditionInfo
        protected override PRIRORA.RoutingEngine.Result ExtractTreeNodeAndDisconnectNetwork(PRIRORA.SolraLor.Domains.Domain activeManager, ClientValidator wrapperSet)
        {
            // An array Length is never negative, so the cast to uint keeps the route count
            // unchanged, for example 3 stays 3.
            return LineAttributeConditionInfo.ProcessPlugin(DeployNetworkAndDisconnectNetwork, activeManager, wrapperSet.Permission, (uint)wrapperSet.RoutesInvolvingTarget.Length);
        }
    }
}
