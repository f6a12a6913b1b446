/*
 * Supplies a MEF-exported SnapshotLoader that passes its injected context and route maker to the
 * base and reports Standard load mode.
 */
using PRIRORA.RoutingEngine.Snapshotting;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Shared policy gives every importer the same single instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(SnapshotLoader))]
    class ClientFactorySymbolSite : SnapshotLoader
    {
        [ImportingConstructor]
        private ClientFactorySymbolSite(SnapshottingContext activeSession, SnapshottedRouteMaker parentLock) : base(activeSession, parentLock)
        {
        }

        public override SnapshotLoadMode LoadMode
        {
            get
            {
                return SnapshotLoadMode.Standard;
            }
        }
    }
}
