/*
 * Enum control for the stereo identity meter's gain option, defaulting to AlignmentSignal. It
 * keeps its value in snapshots of the parent's AutoSection and takes part in master/slave
 * grouping. Each change asks the parent DatabaseResolver to publish its configuration rather than
 * writing a single DSP value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    #region Gain Option

    /// <summary>
    /// Controls the stereo identity meter gain option.
    /// </summary>
    internal class RmsGainOptionGenericFunction : EnumGenericFunction<StereoIdentGainOption>
    {
        private readonly DatabaseResolver parentBlock;
        public RmsGainOptionGenericFunction(string controlId, AssignerRegularity parentBlockName, int parentBlockNumber, int numParams, DatabaseResolver parent) :
            base(defaultValue, null, false)
        {
            // Must be assigned before SetFunctions, because the snapshot storage reads
            // parentBlock.AutoSection.
            this.parentBlock = parent;
            this.SetFunctions(
                new EnumGenericAssignerFunction<StereoIdentGainOption>(controlId, parentBlockName, parentBlockNumber, numParams, urls, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, parentBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] urls = new string[] { "Gain", "Gain Option" };

        #region ValuesThatAreSetOnlyOnceByConstructors

        private static readonly EnumValueEventArgs<StereoIdentGainOption> defaultValue = EnumValueEventArgs<StereoIdentGainOption>.GetEnumValueEventArgs(StereoIdentGainOption.AlignmentSignal);
        #endregion ValuesThatAreSetOnlyOnceByConstructors

        protected override void UpdateHardware()
        {
            // Publishes the parent's whole configuration, so this option reaches the hardware
            // together with the parent's other settings.
            this.parentBlock.PublishConfig();
        }
    }
    #endregion Gain Option
}
