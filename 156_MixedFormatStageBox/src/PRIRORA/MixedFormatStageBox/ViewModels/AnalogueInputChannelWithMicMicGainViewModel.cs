/*
 * Pairs a select switch with the mic gain value control, both registered as children at
 * construction.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	public class AnalogueInputChannelWithMicMicGainViewModel : ContainerViewModel, ISelectableRealValue
	{
	    public AnalogueInputChannelWithMicMicGainViewModel()
	    {
	        AddChildren(SelectViewModel = new LedSwitchAssignerControlViewModel(), RealValueViewModel = new RealAssignerControlViewModel());
	    }

	    [AssignableControl("Select")]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }
		/// <summary>
		/// Always null, so no second value is offered through ISelectableRealValue.
		/// </summary>
		public RealAssignerControlViewModel SecondaryRealValueViewModel => null;
        [AssignableAnalogueInputWithMicControl("Value", "MicGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }
    }
}
