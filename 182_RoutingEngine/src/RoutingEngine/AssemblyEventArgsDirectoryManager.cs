/*
 * Holds an addressed route specifier and the router taken from a snapshotting context, and exposes
 * both through properties that only this class can set. It describes itself with the specifier's
 * network-decorated string. Disposal clears both references when managed resources may be
 * released, and the finally block makes sure the base disposal runs in every case.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class AssemblyEventArgsDirectoryManager : DisposableObject
    {
        private AddressedRoutesSpecifier _addressedRoutesSpecifier;
        private Router _router;

        public AssemblyEventArgsDirectoryManager(SnapshottingContext context, AddressedRoutesSpecifier addressedRoutesSpecifier)
        {
            AddressedRoutesSpecifier = addressedRoutesSpecifier;
            // The router is read from the context once, here, so a later change to context.Router
            // does not reach this instance.
            Router = context.Router;
        }

        public AddressedRoutesSpecifier AddressedRoutesSpecifier
        {
            get { return _addressedRoutesSpecifier; }
            private set { _addressedRoutesSpecifier = value; }
        }

        public Router Router
        {
            get { return _router; }
            private set { _router = value; }
        }

        public override string ToString() => AddressedRoutesSpecifier.ToDecoratedString(DecoratedStringFlags.Network);

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // References are cleared only on the managed path, when canDisposeManagedResources
                // is true.
                if (canDisposeManagedResources)
                {
                    AddressedRoutesSpecifier = null;
                    Router = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
