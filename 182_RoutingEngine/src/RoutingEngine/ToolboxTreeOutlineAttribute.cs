/*
 * Destination-side counterpart of the source-side outline attribute: it returns UnknownDestination
 * and InsufficientDestinationPermission for the two result properties and hands its check to a
 * shared search routine.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    internal class ToolboxTreeOutlineAttribute : TemplateDesignerOutlineAttribute
    {
        public ToolboxTreeOutlineAttribute(Router lockCache, HostID lastLog) : base(lockCache, lastLog)
        {
        }

        protected override Result IncreaseDomainAndReplacePage => Result.UnknownDestination;

        protected override Result HideComponentAndReplacePage => Result.InsufficientDestinationPermission;

        /// <summary>
        /// Passes the base's Router, the domain, the validator's permission and the number of
        /// routes involving the target (cast to uint) to SearchActivity, and returns that result
        /// directly.
        /// </summary>
        protected override Result FindServerAndReplacePage(Domain lockCache, ClientValidator lastLog) =>
            MethodDictionaryOutlineAttribute.SearchActivity(Router, lockCache, lastLog.Permission, (uint)lastLog.RoutesInvolvingTarget.Length);
    }
}
