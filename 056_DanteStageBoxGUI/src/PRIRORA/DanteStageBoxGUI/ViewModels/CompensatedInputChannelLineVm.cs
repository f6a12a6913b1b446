/*
 * Line-level input stage of a compensated channel. It creates a gain label and a gain value built
 * from the supplied clip flags, then registers both as children.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	[ScopeNamePrefix("Line.")]
	public class CompensatedInputChannelLineVm : ContainerViewModel, IChannelGainVm
	{
		private ValueDisplayStringViewModel _gainLabel;
		private ISelectableRealValue _gain;

		public CompensatedInputChannelLineVm(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// The assignment yields the ISelectableRealValue interface type, so the cast to
			// ViewModel is needed to pass it to AddChildren. The cast throws if the gain object is
			// not a ViewModel.
			AddChildren(
				GainLabel = new ValueDisplayStringViewModel(),
				(ViewModel)(Gain = new CompensatedLineGainValueViewModel(signalClipFlags))
			);
		}

		[AssignableCompensatedAnalogueInputControl("GainLabel", "LineGain")]
		public ValueDisplayStringViewModel GainLabel
		{
			get => _gainLabel;
			private set => _gainLabel = value;
		}

		[AssignableComponent("Gain")]
		public ISelectableRealValue Gain
		{
			get => _gain;
			private set => _gain = value;
		}

	}
}
