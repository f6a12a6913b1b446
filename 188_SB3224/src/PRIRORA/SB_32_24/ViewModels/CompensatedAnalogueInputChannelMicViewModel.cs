/*
 * Groups the microphone settings of a compensated analogue input: a phantom power LED switch, a
 * gain label, and a gain value that receives the clip flags passed in. All three are created once
 * in the constructor and registered as children.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
	using TempestDante.IODevice.ViewModels;
	using TempestDante.IODevice.ViewModels.Interfaces;
	using UIFramework.Assigner;
	using UIFramework.Assigner.Annotations;

	[ScopeNamePrefix("Mic.")]
	public class CompensatedAnalogueInputChannelMicViewModel : ContainerViewModel, IChannelGainVm, IHasPhantomPower
	{
		public CompensatedAnalogueInputChannelMicViewModel(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// The as-cast restores the concrete gain type lost by the interface-typed assignment;
			// it cannot yield null here.
			this.AddChildren(
				this.PhantomPower = new LedSwitchAssignerControlViewModel(),
				this.GainLabel = new ValueDisplayStringViewModel(),
				(this.Gain = new CompensatedMicGainValueViewModel(signalClipFlags)) as CompensatedMicGainValueViewModel);
		}

		[AssignableComponent("Gain")]
		public ISelectableRealValue Gain { get; private set; }

		[AssignableControl("GainLabel", "SB_32_24.CompensatedAnalogueInput.MicGain")]
		public ValueDisplayStringViewModel GainLabel { get; private set; }

		[AssignableControl("PhantomPower", "SB_32_24.CompensatedAnalogueInput.PhantomPower")]
		public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }
	}
}
