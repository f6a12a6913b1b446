/*
 * Supplies one shared, MEF-exported SnapshotLoader whose only own behavior is reporting the
 * standard load mode; everything else is inherited from SnapshotLoader.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.RoutingEngine
{
	[Export(typeof(SnapshotLoader))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	class AspectEventArgsMethodTree : SnapshotLoader

	{

		/// <summary>
		/// MEF supplies these three dependencies; the private constructor blocks direct
		/// construction, but MEF still calls it through reflection.
		/// </summary>
		[ImportingConstructor]
		private AspectEventArgsMethodTree(SnapshottingContext outputCollection, SnapshottedRouteMaker childWrapper,
			RouteDatabase previousLine): base(outputCollection, childWrapper, previousLine)
		{
		}

		public override SnapshotLoadMode LoadMode
		{get{return SnapshotLoadMode.Standard;}}
	}
}
