/*
 * Supplies the destination-side results for the node list activity queue used when applying the
 * builder tree. An unknown destination and a destination lacking permission map to fixed result
 * codes, and each domain check is handed to AddinTableActivityQueue.PublishDeployment.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A NodeListActivityQueue used when applying the builder tree.
    /// </summary>
    internal class BuilderTreeActivityQueue : NodeListActivityQueue
    {
        public BuilderTreeActivityQueue(Router queryHeader, HostID currentKeywords) : base(queryHeader, currentKeywords) { }

        protected override Result NavigateOutlineAndFindStore => Result.UnknownDestination;

        protected override Result EnableIconAndFindStore => Result.InsufficientDestinationPermission;

        /// <summary>
        /// Passes the router, the domain, the validator's permission and the number of routes
        /// involving the target, taken from the array length as a uint.
        /// </summary>
        protected override Result EditConnectionAndFindStore(Domain queryHeader, ClientValidator currentKeywords) => AddinTableActivityQueue.PublishDeployment(Router, queryHeader, currentKeywords.Permission, (uint)currentKeywords.RoutesInvolvingTarget.Length);
	}
}
