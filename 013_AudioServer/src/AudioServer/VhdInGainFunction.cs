/*
 * An input gain control whose parent is a ReferenceEditor rather than a DSP block. It holds a real
 * value from -12 to +24 with a default of 0, shown as a gain with the standard FX input gain
 * legends. Snapshots use offset storage, and linked instances use offset-relative grouping. A
 * hardware update logs the value through the editor's sessionPosition trace source and then asks
 * the editor to publish its XML file.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    #region Generic function classes
    internal class VhdInGainFunction : RealGenericFunction
    {
        #region private members
        /// <summary>
        /// Must be non-null at construction, since its AutoSection is read for snapshot storage.
        /// </summary>
        private ReferenceEditor parentProcessingBlock;

        private static RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        #endregion

        #region constructor
        public VhdInGainFunction(string id, int regular, AssignerRegularity regularity, int userData, ReferenceEditor parentProcessingBlock)
            : base(defaultValue, -12.0, +24.0)
        {
            this.parentProcessingBlock = parentProcessingBlock;

            SetFunctions(
                new KnobGenericAssignerFunction(id, regularity, regular, userData,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.FxInputGainLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region private methods
        #endregion

        #region public interface
        #endregion

        protected override void UpdateHardware()
        {
            // Forward control value to DSP chain.
            ReferenceEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "VhdInGainFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            // No DSP value is written here. The only output is the editor's PublishXmlFile call.
            this.parentProcessingBlock.PublishXmlFile();
        }
    }
    #endregion
}
