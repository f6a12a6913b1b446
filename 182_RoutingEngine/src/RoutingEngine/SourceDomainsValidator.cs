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
    internal class SourceDomainsValidator : DomainsValidator
    {
        /// <summary>
        /// Initializes new instance of the <see cref="SourceDomainsValidator"/> class.
        /// </summary>
        public SourceDomainsValidator(IRoutingContext context, HostID hostId)
            : base(context, hostId)
        {
        }

        #region Protected Properties (2)

        /// <inheritdoc/>
        protected override Result UnknownResult
        {
            get
            {
                // A source that cannot be resolved is reported as an unknown source.
                return Result.UnknownSource;
            }
        }

        /// <inheritdoc/>
        protected override Result InsufficientPermissionResult
        {
            get
            {
                return Result.InsufficientSourcePermission;
            }
        }

        #endregion Protected Properties

        #region Protected Methods (1)
        
        /// <inheritdoc/>
        protected override Result ValidateDomain(Domain domain, ClientValidator client)
        {
            // Sources have no capacity limit here. Any resolved, permitted source is accepted.
            return Result.Ok;
        }

        #endregion
    }
}
