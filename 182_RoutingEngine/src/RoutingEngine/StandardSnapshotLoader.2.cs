using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Implementation of <see cref="PRIRORA.RoutingEngine.Snapshotting.SnapshotLoader"/> which
	/// does instantiate <see cref="Route"/>s, as we're actually loading snapshot files here.
	/// </summary>
	[Export(typeof(SnapshotLoader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class StandardSnapshotLoader : SnapshotLoader
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="context">Context in which snapshots will be operating.</param>
		/// <param name="routeMaker">The object responsible for creating new snapshots.</param>
		/// <param name="database">The database in which to save/delete snapshots.</param>
		[ImportingConstructor]
		private StandardSnapshotLoader(SnapshottingContext context, SnapshottedRouteMaker routeMaker, RouteDatabase database)
			: base(context, routeMaker, database)
		{
		}

		/// <summary>
		/// Gets the mode in which to load <see cref="Snapshot"/>s, which is always <see cref="SnapshotLoadMode.Standard"/> on reception clients.
		/// </summary>
		/// <returns>The real load mode.</returns>
		public override SnapshotLoadMode LoadMode { get { return SnapshotLoadMode.Standard; } }
	}
}
