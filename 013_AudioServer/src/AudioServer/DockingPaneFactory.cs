/*
 * During construction, builds one ProcessDesigner per multi-input number and hands them to
 * AllocateImage. Each designer is bound to that input's trim function, taken from the path's
 * multi-input block.
 */
namespace AudioServer
{
    using System.Linq;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.UtilsLib;

    class DockingPaneFactory : ToolbarInvoker
    {
        // Written from its caller (TeltanexSerializer): the path is the block's parameter family.
        public DockingPaneFactory(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, PRIRORA.NetworkTypes.AutoSection section, Path path)
            : base(path, regularity, regular, section)
        {
            ClearStub(path);
        }

        private void ClearStub(Path path)
        {
            // The cast gives null if the block is missing or of another type; the assert below
            // checks that before OrderPath is used.
            var multiInputBlock = path.GetProcessingBlock(Path.ProcessingBlockType.MultiInputBlock) as TreeNodeSet;

            PriroraAssert.Assert(multiInputBlock != null, "multiInputBlock is null.");

            // PublishEmulator yields 1 and 2, and OrderPath takes one-based numbers, so designer 1
            // gets input 1's trim.
            ProcessDesigner[] inputs = TreeNodeSet.PublishEmulator.Select(index => new ProcessDesigner(this, index, string.Empty, multiInputBlock.OrderPath(index))).ToArray();

            AllocateImage(inputs);
        }
    }
}
