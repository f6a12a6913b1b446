using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Pairs the routes specifier of a service with the routing context it belongs to.
    /// </summary>
    internal class RouteService : PRIRORA.UtilsLib.DisposableObject
    {
        /// <summary>
        /// Keeps the routes specifier.
        /// </summary>
        private AddressedRoutesSpecifier addressedRoutesSpecifier;

        /// <summary>
        /// Keeps the routing context.
        /// </summary>
        private IRoutingContext routingContext;

        /// <summary>
        /// Creates a new instance of the <see cref="RouteService"/> class.
        /// </summary>
        /// <param name="snapshottingContext">The context supplying the routing context.</param>
        /// <param name="specifier">The routes specifier.</param>
        public RouteService(PRIRORA.RoutingEngine.Snapshotting.SnapshottingContext snapshottingContext, AddressedRoutesSpecifier specifier)
        {
            this.AddressedRoutesSpecifier = specifier;
            // The routing context is copied when the object is built; a later change to the
            // snapshotting context is not seen here.
            this.RoutingContext = snapshottingContext.RoutingContext;
        }

        /// <summary>
        /// Gets the routes specifier.
        /// </summary>
        public AddressedRoutesSpecifier AddressedRoutesSpecifier
        {
            get
            {
                return addressedRoutesSpecifier;
            }

            private set
            {
                addressedRoutesSpecifier = value;
            }
        }

        /// <summary>
        /// Gets the routing context.
        /// </summary>
        public IRoutingContext RoutingContext
        {
            get
            {
                return routingContext;
            }

            private set
            {
                routingContext = value;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // This depends on both properties being set, so it is only valid before disposal.
            return AddressedRoutesSpecifier.ToDecoratedString(RoutingContext.NetManager, DecoratedStringFlags.Name);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // After disposal both properties are null, so ToString would then throw.
                    AddressedRoutesSpecifier = null;
                    RoutingContext = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
