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
    /// Reverb damping knob, 0..100% with a default of 50. Its value reaches the DSP unscaled
    /// through TreeNodeConverter.BuildPane, so the engine receives a number in the range 0..100.
    /// </summary>
    class ViewInvoker : RealGenericFunction
    {
        // Reference to the control info to which this function belongs
        private TreeNodeConverter owner;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50.0);

		public ViewInvoker(string name, int index, AssignerRegularity regularity,
							  int position, TreeNodeConverter block)
            : base(defaultValue, 0.0, 100.0)
        {
            owner = block;

            // Create a type that implements GenericAssignerFunction (e.g. KnobGenericAssignerFunction)
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, position,
                    DisplayAs.Percent, StandardLegends.ReverbDampingLegends, 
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
            // Unlike the plate functions, this one writes no trace before forwarding the change.
            owner.BuildPane();
        }
    }
}
