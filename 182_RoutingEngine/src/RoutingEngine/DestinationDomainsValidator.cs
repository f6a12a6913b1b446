namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Validation;

    /// <summary>
    /// An object that placed routes (connections between two <see cref="Domain"/>s).
    /// </summary>
    /// <remarks>
    /// This class has no state; an instance of this type is used as a clue to specialize the public
    /// methods of a Domains instance.
    /// </remarks>
    internal class DestinationDomainsValidator : DomainsValidator
    {
        /// <summary>
        /// Initializes new instance of the <see cref="DestinationDomainsValidator"/> class.
        /// </summary>
        public DestinationDomainsValidator(IRoutingContext context, HostID hostId)
            : base(context, hostId)
        {
        }

        #region Protected Properties (2) 

        /// <inheritdoc/>
        protected override Result UnknownResult
        {
            get
            {
                // A destination that cannot be resolved is reported as an unknown destination.
                return Result.UnknownDestination;
            }
        }
        
        /// <inheritdoc/>
        protected override Result InsufficientPermissionResult
        {
            get
            {
                return Result.InsufficientDestinationPermission;
            }
        }

        #endregion Protected Properties 

        #region Protected Methods (1) 

        /// <inheritdoc/>
        protected override Result ValidateDomain(Domain domain, ClientValidator client)
        {
            // The number of routes that already involve the target is passed as the current load
            // when checking capacity. For example, with 2 existing routes and a SummingCount of 4,
            // the route is accepted.
            return this.Context.CheckSummingCapacity(domain, client.Permission, (uint)client.RoutesInvolvingTarget.Length);
        }

        #endregion Protected Methods 
    }
}
