/*
 * Exports one SnapshotLoader per MEF container (shared policy), adding nothing to its base class
 * except reporting the standard load mode.
 */
using PRIRORA.RoutingEngine.Snapshotting;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
  [Export(typeof(SnapshotLoader))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class BuilderSerializerActivityQueue : SnapshotLoader
  {
    /// <summary>
    /// Private, so only the MEF container builds it, supplying both imported arguments.
    /// </summary>
    [ImportingConstructor]
    private BuilderSerializerActivityQueue(SnapshottingContext queryHeader, SnapshottedRouteMaker currentKeywords) : base(queryHeader, currentKeywords)
    { }

    public override SnapshotLoadMode LoadMode => SnapshotLoadMode.Standard;
  }
}
