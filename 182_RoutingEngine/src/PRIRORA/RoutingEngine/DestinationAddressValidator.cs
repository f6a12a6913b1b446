/*
 * Validates routing destinations: a destination needs both the client's permission and enough
 * summing capacity, and failures report destination-specific result codes.
 */
namespace PRIRORA.RoutingEngine
{
    using SolraLor;
    using SolraLor.Domains;

    using PRIRORA.RoutingEngine.Validation;

    internal class DestinationAddressValidator : AddressValidator
    {
        public DestinationAddressValidator(IRoutingContext context, HostID clientHost)
            : base(context, clientHost)
        {
        }

        protected override Result UnknownAddressResult => Result.UnknownDestination;

        protected override Result InsufficientPermissionResult => Result.InsufficientDestinationPermission;

        protected override Result ValidatePermittedDomain(Domain domain, ClientValidator validator)
        {
            // The number of routes that already involve the target is passed as the route count,
            // so capacity is judged against the routes in place before this one.
            return this.Context.CheckSummingCapacity(domain, validator.Permission, (uint)validator.RoutesInvolvingTarget.Length);
        }
    }
}
