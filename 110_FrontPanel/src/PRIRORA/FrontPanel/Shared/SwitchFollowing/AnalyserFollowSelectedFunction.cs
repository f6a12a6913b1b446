/*
 * A boolean switch function, on by default and shown with a yellow LED, that stores its state in
 * the showfile under Misc. Each change only asks the FFT overlay manager to update its
 * follow-selected behaviour, and the new value is not passed along.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.FrontPanel.Shared.FftOverlay;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class AnalyserFollowSelectedFunction : BoolGenericFunction
	{
		/// <summary>
		/// Holds the overlay manager despite the field name; it is the only object UpdateHardware
		/// talks to.
		/// </summary>
		private readonly FftOverlayManager pathSettings;
		public AnalyserFollowSelectedFunction(string defaultHeader, AssignerRegularity regularity, int group, int regular, FftOverlayManager fftOverlayManager)
			: base(s_defaultValue, false)
		{
			this.pathSettings = fftOverlayManager;

			SetFunctions(new SwitchGenericAssignerFunction(defaultHeader, regularity, group, regular, s_children, this),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
						 new NoGenericGrouping(this));

			GenericAssignerFunction.SetBaseColour(LedColourType.Yellow, true);
		}
		static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.True;
		static readonly string[] s_children = { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" };

		protected override void UpdateHardware()
		{
			pathSettings.UpdateFollowSelectedPathFunction();
		}
	}
}
