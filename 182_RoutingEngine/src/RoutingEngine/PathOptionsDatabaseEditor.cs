namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Snapshotting;
    using PRIRORA.UtilsLib;

    /// <summary> Snapshot state of an individual route. </summary>
    internal class PathOptionsDatabaseEditor : DisposableObject
    {
        /// <summary> The routes specifier of the snapshot. </summary>
        private AddressedRoutesSpecifier routesSpecifier;

        /// <summary> The routing context. </summary>
        private IRoutingContext routingContext;

        /// <summary> Initialises a new instance of the <see cref="PathOptionsDatabaseEditor" /> class. </summary>
        /// <param name="snapshottingContext">The snapshotting context.</param>
        /// <param name="routesSpecifier">The routes specifier.</param>
        public PathOptionsDatabaseEditor(SnapshottingContext snapshottingContext, AddressedRoutesSpecifier routesSpecifier)
        {
            // Only the routing context is kept, not the snapshotting context itself.
            AddressedRoutesSpecifier = routesSpecifier;
            RoutingContext = snapshottingContext.RoutingContext;
        }

        /// <summary> Gets or sets the routes specifier. </summary>
        /// <value> The routes specifier. </value>
        public AddressedRoutesSpecifier AddressedRoutesSpecifier
        {
            get
            {
                return routesSpecifier;
            }

            private set
            {
                routesSpecifier = value;
            }
        }

        /// <summary> Gets or sets the routing context. </summary>
        /// <value> The routing context. </value>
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

        /// <summary> Returns a string that represents the current object. </summary>
        /// <returns> A string that represents the current object. </returns>
        public override string ToString()
        {
            // Throws once disposed, since disposal sets both the specifier and the context to
            // null.
            return AddressedRoutesSpecifier.ToDecoratedString(RoutingContext.NetManager, DecoratedStringFlags.DescriptiveValues);
        }

        /// <summary> Custom cleanup. </summary>
        /// <param name="canDisposeManagedResources">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            // The finally makes sure base disposal runs even if clearing the references throws.
            try
            {
                if (canDisposeManagedResources)
                {
                    // Dropping the references lets the specifier and context be collected while
                    // this object is still reachable.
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
