/*
 * A reverb block whose channels come from the parent path's ReverbChannels block. On construction
 * it builds one ReverbEndLayout for each index in ReverbChannelProcessingBlock.ChannelIndices,
 * passing it the matching channel, and hands the array to SetChannels.
 */
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ReverbProcessingBlock : ReverbBlockBase
    {
      public ReverbProcessingBlock(AssignerRegularity regularity, int regular, AutoSection section,
                                     Path parentPath, LedColourType ledColour = LedColourType.Green) :
            base(parentPath, regularity, regular, section, ledColour)
        {
            RegisterCommonFunctions(parentPath);
        }

      private void RegisterCommonFunctions(Path path) {
        // REVERB specific things
        ReverbChannelProcessingBlock forwarder
          = path.GetProcessingBlock(Path.ProcessingBlockType.ReverbChannels) as ReverbChannelProcessingBlock;
        // The query is lazy, so GetChannel runs at ToArray. If the path's block is not a
        // ReverbChannelProcessingBlock, forwarder is null and ToArray throws.
        var forwarder2 = from i in ReverbChannelProcessingBlock.ChannelIndices
                         select new ReverbEndLayout(this, i, "", forwarder.GetChannel(i));

        SetChannels(forwarder2.ToArray());
      }
    }
}
