/*
 * Holds the inputs and outputs that a CommandResolver returns for the range starting at index with
 * the given count. Both arrays are fetched once in the constructor and returned as sequences, and
 * the count is kept exactly as given.
 */
namespace DspIO
{
    using System.Collections.Generic;
    using PRIRORA.CmdInterp;

    public class Outline
    {
        private readonly int count;
        private readonly PackageDesigner[] inputs;
        private readonly MemoryResolver[] outputs;

        public Outline(CommandResolver resolver, int index, int count)
        {
            this.count = count;
            this.inputs = resolver.CloneAction(index, count);
            this.outputs = resolver.SearchConfig(index, count);
        }

        public int PublishClient
        {
            get
            {
                return count;
            }
        }

        public IEnumerable<PackageDesigner> BatchBuildTemplate
        {
            get
            {
                return inputs;
            }
        }

        public IEnumerable<MemoryResolver> SortPlugin
        {
            get
            {
                return outputs;
            }
        }
    }
}
