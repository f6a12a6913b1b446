/*
 * Exports one shared SnapshotLoader to MEF that reports the Standard load mode and inherits all
 * loading behavior from its base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.RoutingEngine
{
    [Export(typeof(SnapshotLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PaneTreeOutlineAttribute : SnapshotLoader
    {
        /// <summary>
        /// MEF calls this private constructor, supplying the context and route maker from the
        /// container.
        /// </summary>
        [ImportingConstructor]
        private PaneTreeOutlineAttribute(SnapshottingContext context, SnapshottedRouteMaker creator)
            : base(context, creator) { }

        public override SnapshotLoadMode LoadMode
        {
            get { return SnapshotLoadMode.Standard; }
        }
    }
}
