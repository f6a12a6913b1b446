using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A class for reading in a IO point assignment snapshot from a persisted
    /// snapshot file.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SnapshotLoader))]
    class PaneCollectionDirectoryManager : SnapshotLoader
    {
        /// <summary>
        /// MEF supplies both arguments, and the Shared policy keeps one instance per container, so
        /// this runs once per container.
        /// </summary>
        [ImportingConstructor]
        PaneCollectionDirectoryManager(SnapshottingContext context,
                                       SnapshottedRouteMaker routeMaker) : base(context, routeMaker)
        {
        }

        #region SnapshotLoader implementation

        /// <summary>
        /// Always Standard, since this loader reports no other mode.
        /// </summary>
        public override SnapshotLoadMode LoadMode
        {
            get { return SnapshotLoadMode.Standard; }
        }

        #endregion
    }
}
