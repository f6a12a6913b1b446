using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Source check. Its decision always returns Ok, whatever the permission, the exclusive flag or
    /// how many routes already involve the source, so this override never rejects a source.
    /// </summary>
    class ToolboxCollectionConditionInfo : PRIRORA.RoutingEngine.Infos.DeviceDesignerConditionInfo
    {
        // PRAGMA MARK - Construction
        public ToolboxCollectionConditionInfo(PRIRORA.RoutingEngine.IRoutingContext activeManager, PRIRORA.SolraLor.HostID wrapperSet) : base(activeManager, wrapperSet) { }

        // PRAGMA MARK - Outcomes
        protected override PRIRORA.RoutingEngine.Result UnregisterQueueAndDisconnectNetwork
        {
            get
            {
                // Source counterpart of UnknownDestination in the destination check.
                return PRIRORA.RoutingEngine.Result.UnknownSource;
            }
        }

        protected override PRIRORA.RoutingEngine.Result DeployPathAndDisconnectNetwork
        {
            get
            {
                // Source counterpart of InsufficientDestinationPermission.
                return PRIRORA.RoutingEngine.Result.InsufficientSourcePermission;
            }
        }

        // PRAGMA MARK - PRIRORA.RoutingEngine.Infos.DeviceDesignerConditionInfo
        protected override PRIRORA.RoutingEngine.Result ExtractTreeNodeAndDisconnectNetwork(PRIRORA.SolraLor.Domains.Domain activeManager, ClientValidator wrapperSet)
        {
            // At the moment we don't care about access result on this.
            if (wrapperSet.RoutesInvolvingTarget.Length > 0)
            {
                // If we know that there is a route - we don't care about: Permission, Exclusive, Unsupported.
                if (wrapperSet.Result.HasBitFlag(ValidationCodes.Exclusive))
                {
                }
            }
            
            //we actually don't know
            return PRIRORA.RoutingEngine.Result.Ok;
        }
    }
}
