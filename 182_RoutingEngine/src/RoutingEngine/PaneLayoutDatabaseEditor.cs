namespace PRIRORA.RoutingEngine
{
    #region Using Directives

    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Snapshotting;
    using PRIRORA.UtilsLib;
    using System.ComponentModel.Composition;

    #endregion

    /// <summary> A MEF-based default implementation for creating snapshots. </summary>
    [Export(typeof(SnapshotLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PaneLayoutDatabaseEditor : SnapshotLoader
    {
        /// <summary> Initialises a new instance of the <see cref="PaneLayoutDatabaseEditor" /> class. </summary>
        /// <param name="snapshottingContext">The snapshotting context.</param>
        /// <param name="routeMaker">The snapshotted route maker.</param>
        /// <param name="routeDatabase">The route database.</param>
        [ImportingConstructor]
        private PaneLayoutDatabaseEditor(SnapshottingContext snapshottingContext, SnapshottedRouteMaker routeMaker, RouteDatabase routeDatabase)
            : base(snapshottingContext, routeMaker, routeDatabase)
        {
        }

        /// <summary> Snapshot loading mode. Indicates whether the snapshops application mode should be Standard or Phantom. </summary>
        /// <value> The snapshot loading mode. </value>
        public override SnapshotLoadMode LoadMode
        {
            get
            {
                // This loader always applies snapshots in Standard mode, never Phantom.
                return SnapshotLoadMode.Standard;
            }
        }
    }
}
