namespace AudioServer
{
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Meter source selector that meters the drive controller of a block.
    /// </summary>
    internal class DriveMeterSourceSelector : MeterSourceSelector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveMeterSourceSelector"/> class.
        /// </summary>
        /// <param name="str">The function name.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="current">The assigner current.</param>
        /// <param name="funcIndex">The funcIndex of the assigner function.</param>
        /// <param name="meterableControlInfo">The control info that is metered.</param>
        /// <param name="dspOffset">The DSP offset.</param>
        /// <param name="displayAs">The display as for the assigner function.</param>
        public DriveMeterSourceSelector(
            string str,
            AssignerRegularity regularity,
            int current,
            int funcIndex,
            ControlInfo meterableControlInfo,
            int dspOffset = 0,
            DisplayAs displayAs = DisplayAs.MeterSource2)
            : base(str, regularity, current, funcIndex, meterableControlInfo, dspOffset, displayAs)
        {
        }

        /// <summary>
        /// Meters the drive controller instead of the main processing block; non-ControlInfo blocks
        /// give null.
        /// </summary>
        protected override IGraphableProcessBlock GetGraphableProcessBlock(ProcessingBlock processingBlock)
        {
            return (processingBlock as ControlInfo)?.DriveController;
        }
    }
}
