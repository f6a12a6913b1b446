/*
 * Groups the line-level gain of a compensated analogue input: a display label and a gain value
 * built from the given clip flags, both added as children.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
	using TempestDante.IODevice.ViewModels;
	using TempestDante.IODevice.ViewModels.Interfaces;
	using UIFramework.Assigner;
	using UIFramework.Assigner.Annotations;

	[ScopeNamePrefix("Line.")]
	public class CompensatedAnalogueInputChannelLineViewModel : ContainerViewModel, IChannelGainVm
	{
		public CompensatedAnalogueInputChannelLineViewModel(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// The assignment expression is typed as ISelectableRealValue, so the as-cast passes
			// the concrete, never-null object to AddChildren.
			this.AddChildren(
				this.GainLabel = new ValueDisplayStringViewModel(),
				(this.Gain = new CompensatedLineGainValueViewModel(signalClipFlags)) as CompensatedLineGainValueViewModel);
		}

		[AssignableControl("GainLabel", "SB_32_24.CompensatedAnalogueInput.LineGain")]
		public ValueDisplayStringViewModel GainLabel { get; private set; }

		[AssignableComponent("Gain")]
		public ISelectableRealValue Gain { get; private set; }
	}
}
