/*
 * A snapshot loader exported through MEF as a single shared instance; it hands its imported
 * dependencies to the base class and reports the Standard load mode.
 */
namespace PRIRORA.RoutingEngine
{
	using PRIRORA.RoutingEngine;
	using PRIRORA.RoutingEngine.Snapshotting;

	[System.ComponentModel.Composition.Export(typeof(SnapshotLoader))]
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	class StandardSnapshotLoader : SnapshotLoader
	{
		/// <summary>
		/// MEF builds the loader through this constructor, supplying all three arguments from the
		/// container's exports.
		/// </summary>
		[System.ComponentModel.Composition.ImportingConstructor]
		StandardSnapshotLoader(SnapshottingContext context, SnapshottedRouteMaker routeMaker, RouteDatabase routeDatabase)
			: base(context, routeMaker, routeDatabase)
		{
		}

		/// <summary>
		/// This is the loader's only override.
		/// </summary>
		public override SnapshotLoadMode LoadMode 
		{ 
			get { return SnapshotLoadMode.Standard; }
		}
	}
}
