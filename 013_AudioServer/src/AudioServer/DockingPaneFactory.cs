namespace AudioServer
{
    using System.Linq;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.UtilsLib;

    class DockingPaneFactory : ToolbarInvoker
    {
        private void ClearStub(Path path)
        {
            // The path must hold a multi-input block of this exact type.
            var multiInputBlock = path.GetProcessingBlock(Path.ProcessingBlockType.MultiInput) as TreeNodeSet;

            PriroraAssert.Assert(multiInputBlock != null, "multiInputBlock is null.");

            // Builds one entry for each input, 1 and 2, each tied to that input's trim.
            ProcessDesigner[] inputs = TreeNodeSet.PublishEmulator.Select(index => new ProcessDesigner(this, index, string.Empty, multiInputBlock.OrderPath(index))).ToArray();

            AllocateImage(inputs);
        }
    }
}
