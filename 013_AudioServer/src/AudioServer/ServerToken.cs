using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.MeterManagerLib;
using PRIRORA.AudioServer.ObjectSolutionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Meter list whose source info always comes from the block set by AddDrive, whichever block is
    /// asked for.
    /// </summary>
    internal class ServerToken: SolutionList
    {
        private                   BitmapSettings BitmapSettings_Block;

        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
        {
            return base.GetSourceInfo(BitmapSettings_Block, blockMeterIndex, legNumberInBlock);
        }

        /// <summary>
        /// Replaces the metered block and refreshes the source info at once, so meters switch
        /// without waiting for another update.
        /// </summary>
        public void AddDrive(BitmapSettings nameToken)
        {
            BitmapSettings_Block = nameToken;
            UpdateMeterSourceInfo();
        }
    }
}
