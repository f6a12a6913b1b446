using System.Diagnostics;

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
	/// Plate diffusion knob, 0..100% with a default of 80. It forwards value changes to
	/// GroupToken.ToggleView.
	/// </summary>
	internal class WindowProvider : RealGenericFunction
    {
        // Reference to the control info to which this function belongs
        private GroupToken owner;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(80.0);

		public WindowProvider(string name, int index, AssignerRegularity regularity,
							  int position, GroupToken block)
            : base(defaultValue, 0.0, 100.0)
        {
            owner = block;

            // Create a type that implements GenericAssignerFunction (e.g. KnobGenericAssignerFunction)
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, position,
                    DisplayAs.Percent, StandardLegends.ReverbDiffusionLegends, 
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
            // Every active-value change ends in GroupToken.ToggleView, which writes to the DSP
            // only when a plate process is allocated.
            GroupToken.rootFont.TraceEvent(TraceEventType.Verbose, 0, 
				"ReverbPlateVerbDiffusionFunction: Update Hardware called with value {0}", base.CurrentRealValue);

            // Send Active value to owning controlinfo (also due to get value set into dsp)
            owner.ToggleView();
        }
    }
}
