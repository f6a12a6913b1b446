/*
 * A boolean switch function, on by default and shown with a cyan LED, that stores its state in the
 * showfile under Misc. On each change it only tells the FFT overlay manager to update its enable
 * state, without passing the new value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.FrontPanel.Shared.FftOverlay;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class AnalyserEnableFunction : BoolGenericFunction
	{
		private readonly FftOverlayManager pathSettings;

		public AnalyserEnableFunction(string defaultHeader, AssignerRegularity regularity, int group, int regular, FftOverlayManager fftOverlayManager)
			: base(s_defaultValue, false)
		{
			pathSettings = fftOverlayManager;

			SetFunctions(new SwitchGenericAssignerFunction(defaultHeader, regularity, group, regular, s_children, this),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
						 new NoGenericGrouping(this));

			GenericAssignerFunction.SetBaseColour(LedColourType.Cyan, true);
		}

		static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.True;
		/// <summary>
		/// Name strings handed to the switch assigner function, from the shortest form to the
		/// longest.
		/// </summary>
		static readonly string[] s_children = { "En", "En Analyser", "Enable Analyser" };

		protected override void UpdateHardware()
		{
			pathSettings.UpdateEnableFftOverlayFunction();
		}

	}
}
