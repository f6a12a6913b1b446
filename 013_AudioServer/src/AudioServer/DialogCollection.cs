using System.Diagnostics;

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.SpecialParameterTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	/// <summary>
	/// Plate decay knob, 100..30000 ms with a default of 1732. It is shown linearly and passes
	/// 4000.0 as an extra assigner argument.
	/// </summary>
	internal class DialogCollection : RealGenericFunction
    {
        // Reference to the control info to which this function belongs
        private GroupToken owner;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1732.0);

		public DialogCollection(string name, int index, AssignerRegularity regularity,
							  int position, GroupToken block)
            : base(defaultValue, 100.0, 30000)
        {
            owner = block;

            // Create a type that implements GenericAssignerFunction (e.g. KnobGenericAssignerFunction)
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, position,
                    DisplayAs.Linear, StandardLegends.ReverbDecayLegends, 
                    this, false, default(ScaleType), double.NaN, 4000.0), // Know that assigner-side distances represent a relative change (not absolute)
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        private void SyncCallback()
        {
        }

        // This function called by RealValueFunction when Active Value changes
        protected override void UpdateHardware()
        {
            // Every active-value change ends in GroupToken.CloseGroup, which writes to the DSP
            // only when a plate process is allocated.
            GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0, 
				"ReverbPlateVerbDecayFunction: Update Hardware called with value {0}", base.CurrentRealValue);

            // Send Active value to owning controlinfo (also due to get value set into dsp)
            owner.CloseGroup();
        }
    }
}
