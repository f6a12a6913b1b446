/*
 * Builds an options set from a path's compression block, with one section for each index in
 * ImageScope.OpenAssembly. Each section has an empty label and holds the block function returned
 * by OrderPage for that index. The compression block must be an ImageScope.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    internal class OutlineType : OptionsSet 
    {
        public OutlineType(AssignerRegularity regularity, int regular, AutoSection autoSection, Path path, 
                         LedColourType ledColour = LedColourType.Green)
            : base(path, regularity, regular, autoSection, ledColour)
        {

            CreateSections(path);
        }

        private void CreateSections(Path path)
        {
            var block = (path.GetProcessingBlock(Path.ProcessingBlockType.Compression) as ImageScope);

            // The section index and the OrderPage index are the same value, so section order
            // follows OpenAssembly.
            var items =
                   from index in ImageScope.OpenAssembly
                   select new ConfigFactory(this, index, "", block.OrderPage(index));

            this.PublishMenu(items.ToArray());
        }
    }
}
