/*
 * Pairs a route specifier with the route factory taken from a domain factory, so that the
 * specifier can be rendered as decorated text for logging. Disposal drops both references.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class RouteMakingScope : DisposableObject
    {
        private TeltanexFactoryRegistryTree routeFactory;
        #region Public Init
        public RouteMakingScope(DomainFactoryRegistryTree domainFactory, PathEditorRegistryTree addressedRoutesSpecifier)
        {
            this.AddressedRoutesSpecifier = addressedRoutesSpecifier;
            // Only the factory's InsertPane is kept, not the domain factory itself; ToString uses
            // its NavigateSolution to decorate the text.
            this.routeFactory = domainFactory.InsertPane;
        }
        #endregion

        #region Public Instance

        public PathEditorRegistryTree AddressedRoutesSpecifier
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return this.AddressedRoutesSpecifier.ToDecoratedString(
                this.routeFactory.NavigateSolution,
                DecoratedStringFlags.StandardDecorators);
        }
        #endregion

        #region Public Disposer

        /// <summary>
        /// The references are cleared only on an explicit dispose, not from a finalizer.
        /// base.Dispose sits in finally, so the base class's disposal runs whatever the branch
        /// above does.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.AddressedRoutesSpecifier = null;
                    this.routeFactory = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
