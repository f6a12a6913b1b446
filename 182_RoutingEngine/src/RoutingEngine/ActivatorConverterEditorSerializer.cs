/*
 * Specializes the base component-context serializer with fixed results for an unknown source and
 * for insufficient source permission, plus a route check against a domain and validator.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
    internal class ActivatorConverterEditorSerializer : ComponentContextEditorSerializer
    {
        public ActivatorConverterEditorSerializer(Router parentUri, HostID cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }

        protected override Result FormatToolbarAndReplaceBuilder => Result.UnknownSource;

        protected override Result ResolveStreamAndReplaceBuilder => Result.InsufficientSourcePermission;

        /// <summary>
        /// Returns Ok for every input, whether the validator lists routes involving the target or
        /// the array is empty.
        /// </summary>
        protected override Result CopyBookmarkAndReplaceBuilder(Domain parentUri, ClientValidator cancelAvailable)
        {
            if (cancelAvailable.RoutesInvolvingTarget.Length > 0)
            {
                cancelAvailable.Result.HasBitFlag(ValidationCodes.Exclusive);
            }

            return Result.Ok;
        }
    }
}
