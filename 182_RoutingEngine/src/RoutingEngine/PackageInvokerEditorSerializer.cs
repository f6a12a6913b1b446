/*
 * Specializes the base serializer with results for an unknown destination and for insufficient
 * destination permission, and delegates its route check to
 * WindowLayoutEditorSerializer.ChangeProcess.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    internal class PackageInvokerEditorSerializer : ComponentContextEditorSerializer
    {
        public PackageInvokerEditorSerializer(Router parentUri, HostID cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }

        protected override Result FormatToolbarAndReplaceBuilder => Result.UnknownDestination;

        protected override Result ResolveStreamAndReplaceBuilder => Result.InsufficientDestinationPermission;

        /// <summary>
        /// Passes the router, domain, validator permission and route count; the count is cast to
        /// uint, so an empty array passes zero.
        /// </summary>
        protected override Result CopyBookmarkAndReplaceBuilder(Domain parentUri, ClientValidator cancelAvailable) => WindowLayoutEditorSerializer.ChangeProcess(Router, parentUri, cancelAvailable.Permission, (uint)cancelAvailable.RoutesInvolvingTarget.Length);
    }
}
