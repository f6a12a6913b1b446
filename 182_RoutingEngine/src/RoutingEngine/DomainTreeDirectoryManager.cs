/*
 * Specializes the context-stack directory manager for the source side. Its two failure results are
 * UnknownSource and InsufficientSourcePermission, and its domain hook returns Ok whatever the
 * validator holds.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
namespace PRIRORA.RoutingEngine
{

    class DomainTreeDirectoryManager : ContextStackDirectoryManager
    {

        public DomainTreeDirectoryManager(Router captionID, HostID firstAddress) : base(captionID, firstAddress) { }
        /// <summary>
        /// These are the source-side counterparts of the destination results that
        /// NodeInfoDirectoryManager returns from the same two properties.
        /// </summary>
        protected override Result IncreaseIconAndReplaceDomain { get { return Result.UnknownSource; } }
        protected override Result ProcessNetworkAndReplaceDomain { get { return Result.InsufficientSourcePermission; } }

        protected override Result HideSymbolAndReplaceDomain(Domain captionID, ClientValidator firstAddress)
        {
            if (firstAddress.RoutesInvolvingTarget.Length > 0)
                firstAddress.Result.HasBitFlag(ValidationCodes.Exclusive);
            // Ok is returned on both paths, whether or not any routes involve the target, so this
            // hook never rejects a domain.
            return Result.Ok;
        }
    }
}
