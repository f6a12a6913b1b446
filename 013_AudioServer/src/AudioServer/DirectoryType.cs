using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.SpecialParameterTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// Reverb output gain knob, -20..+20 dB with a default of 0. TreeNodeConverter.CloseDockingPane
    /// converts the value to a linear gain, so 0 dB becomes unity.
    /// </summary>
    class DirectoryType : RealGenericFunction
    {
        // Reference to the control info to which this function belongs
        private TreeNodeConverter owner;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

		public DirectoryType(string name, int index, AssignerRegularity regularity,
							  int position, TreeNodeConverter block)
            : base(defaultValue, -20.0, 20.0)
        {
            owner = block;

            // Create a type that implements GenericAssignerFunction (e.g. KnobGenericAssignerFunction)
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, position,
                    DisplayAs.Decibels, StandardLegends.FxOutputGainLegends, 
                    this, false), // Know that assigner-side distances represent a relative change (not absolute)
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        private void SyncCallback()
        {
        }

        // This function called by RealValueFunction when Active Value changes
        protected override void UpdateHardware()
        {
            // No trace is written here. The owner logs the gain value it writes.
            owner.CloseDockingPane();
        }
    }
}
