/*
 * Validates routing sources; once the client has permission, a source needs no further check, and
 * failures report source-specific result codes.
 */
namespace PRIRORA.RoutingEngine
{
    using SolraLor;
    using SolraLor.Domains;

    using PRIRORA.RoutingEngine.Validation;

    using UtilsLib;

    internal class SourceAddressValidator : AddressValidator
    {
        public SourceAddressValidator(IRoutingContext context, HostID clientHost) : base(context, clientHost)
        {
        }

        protected override Result UnknownAddressResult => Result.UnknownSource;

        protected override Result InsufficientPermissionResult => Result.InsufficientSourcePermission;

        protected override Result ValidatePermittedDomain(Domain domain, ClientValidator validator)
        {
            // Sources have no capacity limit, so a permitted source always gets Ok.
            return Result.Ok;
        }
    }
}
