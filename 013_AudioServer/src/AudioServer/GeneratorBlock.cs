/*
 * Declares a processing block that adds nothing of its own: it passes AutoSection.Test,
 * LedColourType.Green, true and false to the ProcessingBlock base.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class GeneratorBlock : ProcessingBlock
    {
        public GeneratorBlock(AssignerRegularity regularity, int index) : base(regularity, index, AutoSection.Test, LedColourType.Green, true, false)
        {
        }
    }
}
