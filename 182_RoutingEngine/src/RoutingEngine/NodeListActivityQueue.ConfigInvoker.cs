/*
 * Supplies the source-side results for the node list activity queue used when activating the
 * created channels. An unknown source and a source lacking permission map to fixed codes, and the
 * per-domain check looks at the routes involving the target.
 */
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A NodeListActivityQueue used when activating the created channels.
    /// </summary>
    internal class ConfigInvokerActivityQueue : NodeListActivityQueue
	{
        public ConfigInvokerActivityQueue(Router queryHeader, HostID currentKeywords) : base(queryHeader, currentKeywords) { }

        /// <summary>
        /// Reports the source side here, where the builder-tree queue reports the destination side.
        /// </summary>
        protected override Result NavigateOutlineAndFindStore => Result.UnknownSource;

        protected override Result EnableIconAndFindStore => Result.InsufficientSourcePermission;

        protected override Result EditConnectionAndFindStore(Domain queryHeader, ClientValidator currentKeywords)
        {
            if (currentKeywords.RoutesInvolvingTarget.Length > 0) // Check for more routes using the same configs.
                currentKeywords.Result.HasBitFlag(ValidationCodes.Exclusive);
            // The result is Ok whether or not other routes involve the target.
            return Result.Ok;
        }
    }
}
