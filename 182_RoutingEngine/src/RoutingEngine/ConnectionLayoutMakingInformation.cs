/*
 * Carries a routes specifier and the router taken from the snapshotting context for the span of
 * one making attempt. Disposing it drops both references.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class ConnectionLayoutMakingInformation : DisposableObject
    {
        public ConnectionLayoutMakingInformation(SnapshottingContext snapshottingContext, AddressedRoutesSpecifier routesSpecifier)
        {
            AddressedRoutesSpecifier = routesSpecifier;
            // Only the router is kept from the context, not the context itself.
            Router = snapshottingContext.Router;

        }
        public AddressedRoutesSpecifier AddressedRoutesSpecifier { get; private set; }
        public Router Router { get; private set; }

        /// <summary>
        /// The specifier is set to null on disposal, so this must be called before the object is
        /// disposed.
        /// </summary>
        public override string ToString()
        {
            return AddressedRoutesSpecifier.ToDecoratedString();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    AddressedRoutesSpecifier = null;
                    Router = null;
                }
            }
            finally
            {
                // The base disposal runs even if clearing the references throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

    }

}
