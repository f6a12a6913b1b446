/*
 * Specializes TemplateDesignerOutlineAttribute with source-side outcomes: the constructor forwards
 * the router and host ID to the base, and the overrides supply UnknownSource and
 * InsufficientSourcePermission as the results the base class reads.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using static PRIRORA.RoutingEngine.Validation.ValidationCodesExtensions;

namespace PRIRORA.RoutingEngine
{
    internal class ProjectInvokerOutlineAttribute : TemplateDesignerOutlineAttribute
    {
        /// <summary>
        /// Both arguments pass through to the base unchanged, and this class keeps no state of its
        /// own.
        /// </summary>
        public ProjectInvokerOutlineAttribute(Router lockCache, HostID lastLog) : base(lockCache, lastLog)
        {
        }

        protected override Result IncreaseDomainAndReplacePage => Result.UnknownSource;

        protected override Result HideComponentAndReplacePage => Result.InsufficientSourcePermission;

        protected override Result FindServerAndReplacePage(Domain lockCache, ClientValidator lastLog) =>
            lastLog.RoutesInvolvingTarget.Length == 0 || lastLog.Result.HasBitFlag(ValidationCodes.Exclusive) ? Result.Ok : Result.Ok;
    }
}
