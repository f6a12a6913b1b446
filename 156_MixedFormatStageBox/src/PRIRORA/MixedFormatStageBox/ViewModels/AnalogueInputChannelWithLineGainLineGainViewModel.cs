/*
 * Pairs a select switch with the line gain value control, both created once and registered as
 * children in the constructor.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	public class AnalogueInputChannelWithLineGainLineGainViewModel : ContainerViewModel, ISelectableRealValue
	{
	    public AnalogueInputChannelWithLineGainLineGainViewModel()
	    {
	        AddChildren(SelectViewModel = new LedSwitchAssignerControlViewModel(), RealValueViewModel = new RealAssignerControlViewModel());
	    }

	    [AssignableControl("Select")]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }
		/// <summary>
		/// Always null, so consumers of ISelectableRealValue get no second value from this type.
		/// </summary>
		public RealAssignerControlViewModel SecondaryRealValueViewModel => null;
        [AssignableAnalogueInputWithLineControl("Value", "LineGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }
    }
}
