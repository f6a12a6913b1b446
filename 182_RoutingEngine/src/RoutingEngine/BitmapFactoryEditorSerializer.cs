/*
 * Exports a single shared SnapshotLoader that passes its imported context and route maker to the
 * base loader and reports the standard load mode.
 */
using PRIRORA.RoutingEngine.Snapshotting;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SnapshotLoader))]
    internal class BitmapFactoryEditorSerializer: SnapshotLoader
    {
        /// <summary>
        /// MEF can call this private constructor because it is marked as the importing constructor.
        /// </summary>
        [ImportingConstructor]
        private BitmapFactoryEditorSerializer(
            SnapshottingContext context,
            SnapshottedRouteMaker routeMaker) : base(context, routeMaker)
        {

        }

        public override SnapshotLoadMode LoadMode { get => SnapshotLoadMode.Standard; }
    }
}
