namespace AudioServer
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.GenericFunctionLib;


    /// <summary>
    /// The alternate pan folddown processing block.
    /// </summary>
    internal class MultiFormatMonitoringProcessingBlock : ProcessingBlock
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFormatMonitoringProcessingBlock"/> class.
        /// </summary>
        public MultiFormatMonitoringProcessingBlock(
            AssignerRegularity surface,
            int backGroup,
            Path path,
            bool useFolddown)
            : base(surface, backGroup, default(AutoSection), LedColourType.LedColourOff, false, false)
        {
            // The folddown function is stored only when folddown is asked for. Otherwise the block
            // holds no functions.
            if (useFolddown)
            {
                this.StoreFunction(new AltPanFolddownFunction("AltPanFolddown", surface, backGroup, 0, path), null);
            }
        }

        #endregion
    }
}
