using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Stores a reference to a <see cref="Route"/>'s <see cref="IRoutingContext"/> and its from- and to-endpoints.
    /// </summary>
    class RouteCreationInfo : DisposableObject
    {
        private IRoutingContext routingContext;
        private AddressedRoutesSpecifier addressedRoutesSpecifier;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="snapshottingContext">The  <see cref="SnapshottingContext"/> whose <see cref="IRoutingContext"/> to use.</param>
        /// <param name="specifier">The <see cref="AddressedRoutesSpecifier"/> to use.</param>
        public RouteCreationInfo(SnapshottingContext snapshottingContext, AddressedRoutesSpecifier specifier)
        {
            AddressedRoutesSpecifier = specifier;
            RoutingContext = snapshottingContext.RoutingContext;
        }

        public AddressedRoutesSpecifier AddressedRoutesSpecifier
        {
            get { return addressedRoutesSpecifier; }
            private set { addressedRoutesSpecifier = value; }
        }

        public IRoutingContext RoutingContext
        {
            get { return routingContext; }
            private set { routingContext = value; }
        }

        /// <summary>
        /// Returns the full string representation of the wrapped <see cref="AddressedRoutesSpecifier"/>.
        /// </summary>
        /// <returns>The full string representation.</returns>
        public override string ToString()
        {
            return AddressedRoutesSpecifier.ToDecoratedString(RoutingContext.NetManager, DecoratedStringFlags.ShowTypes);
        }

        /// <summary>
        /// Only the references are dropped; the specifier and context are not disposed here because
        /// this instance does not own them.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try {
                if (canDisposeManagedResources) {
                    // Can't use Deleter, etc.
                    AddressedRoutesSpecifier = null;
                    RoutingContext = null;
                }
            } finally {
                // In the finally block so the base disposal runs even if clearing the properties
                // throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
