namespace PRIRORA.ViewModel.Effects
{
    using PRIRORA.NetworkTypes;
    
    /// <summary>
    ///     The container of the DSP's usage with regards to blocks and batches.
    /// </summary>
    public class DspAllocationProfile
    {
        private readonly int dspBlocks;

        private readonly int dspBatches;

        private readonly int inUseBlocks;

        private readonly int maxInUseBlocks;
        
        private readonly int maxDspBlocks;
        
        private readonly int blockSize;

        private readonly double percentageDspUsedIncSpare;

        private readonly double percentageDspBatchSpare;

        /// <summary>
        ///     Initialises a new instance of the <see cref="DspAllocationProfile"/> class.
        /// </summary>
        /// <param name="usageData">
        ///     The data to take the initial values from.
        /// </param>
        public DspAllocationProfile(EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData usageData)
        {
            // Copies a snapshot of the usage data. Later changes to usage do not show here until a
            // new profile is built.
            this.dspBlocks = usageData.NumDspBlocksAllocatedIncSpare;
            this.dspBatches = usageData.NumDspBatchesAllocated;
            this.inUseBlocks = usageData.NumInUseBlocks;
            this.maxInUseBlocks = usageData.MaxInUseBlocks;
            this.maxDspBlocks = usageData.MaxDspBlocks;
            // Every slave count below multiplies a block count by this size. For example, 3 blocks
            // of size 4 give 12 slaves.
            this.blockSize = usageData.BlockSize;
            this.percentageDspUsedIncSpare = usageData.PercentageDspUsedIncSpare;
            this.percentageDspBatchSpare = usageData.PercentageDspBatchSpare;
        }

        /// <summary>
        ///     Gets number of DSPs being used by the effet type
        /// </summary>
        public int NumberOfDspBlocks => this.dspBlocks;

        /// <summary>
        ///     Gets the number of DSP Batches the DSPs have been placed into.
        /// </summary>
        public int NumberOfDspBatches => this.dspBatches;

        /// <summary>
        ///     Gets the total number of DSP slaves that have been allocated based on the number of blocks and block size.
        /// </summary>
        public int NumberOfDspSlaves => this.dspBlocks * this.blockSize;

        /// <summary>
        ///     Gets the number of DSP slaves currently in use.
        /// </summary>
        public int NumberOfInUseSlaves => this.inUseBlocks * this.blockSize;

        /// <summary>
        ///     Gets the maximum number of DSP slaves.
        /// </summary>
        public int MaxDspSlaves => this.maxDspBlocks * this.blockSize;
                
        /// <summary>
        ///     Gets the maximum number of DSP slaves in use.
        /// </summary>
        public int MaxInUseSlaves => this.maxInUseBlocks * this.blockSize;

        /// <summary>
        ///     Gets the percentage of the DSP slaves currently in use.
        /// </summary>
        public double PercentageSlaves
        {
            get
            {
                return this.MaxInUseSlaves == 0 ? 
                    0.0 : 
                    (double) this.NumberOfInUseSlaves / this.MaxDspSlaves * 100.0;
            }
        }

        /// <summary>
        /// Gets the total percentage of DSP used including those in the current batch that have not been used
        /// </summary>
        public double PercentageTotal => this.percentageDspUsedIncSpare;
        
        /// <summary>
        ///     Gets the total percentage of the DSP that is not assigned to any block (in any batch).
        /// </summary>
        public double PercentageNotInUse => this.percentageDspBatchSpare;

        /// <summary>
        /// Gets the total percentage of the DSP currently in use, (block total size - spare)
        /// </summary>
        public double PercentageInUse => this.percentageDspUsedIncSpare - this.percentageDspBatchSpare;

        /// <summary>
        ///     Gets the percentage spare before the latest added batch. This is used to show the dotted line inside the block
        ///     batch meter.
        /// </summary>
        public double PercentageStartOfLatestBatch
        {
            get
            {
                // When the batch count equals the block count, no dotted line is shown.
                if (this.Style != Batching.Batched) return 0;

                // Assumes batches of equal size. For example, a total of 60% over 3 batches gives
                // 60 - 20 = 40%.
                return this.PercentageTotal - (this.PercentageTotal / this.NumberOfDspBatches);
            }
        }
        
        /// <summary>
        ///     Gets the type of batching the DSP is being used with.
        /// </summary>
        public Batching Style
        {
            get
            {
                // Zero batches means no allocation is known yet. This is checked first, so zero
                // blocks also reports Unknown rather than NotBatched.
                if (this.NumberOfDspBatches == 0) return Batching.Unknown;
                // Equal counts mean every block is its own batch, for example 4 blocks in 4
                // batches. 4 blocks in 2 batches counts as Batched.
                if (this.NumberOfDspBatches == this.NumberOfDspBlocks) return Batching.NotBatched;
                return Batching.Batched;
            }
        }
    }
}
