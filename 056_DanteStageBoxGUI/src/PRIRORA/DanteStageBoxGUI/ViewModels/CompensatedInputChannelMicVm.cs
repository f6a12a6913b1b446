/*
 * Mic-level input stage of a compensated channel. It creates a phantom power switch, a limiter
 * switch, a limiter-active LED, a gain label and a gain value built from the supplied clip flags.
 * All five are registered as children in that order and exposed through private-set properties.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	[ScopeNamePrefix("Mic.")]
	public class CompensatedInputChannelMicVm : ContainerViewModel, IChannelGainVm, IHasPhantomPower, IHasLimiter
	{
		private ISelectableRealValue _gain;
		private ValueDisplayStringViewModel _gainLabel;
		private LedSwitchAssignerControlViewModel _limiterIn;
		private LedAssignerControlViewModel _limiterActive;
		private LedSwitchAssignerControlViewModel _phantomPower;

		public CompensatedInputChannelMicVm(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// Gain is typed as the interface ISelectableRealValue, so its assignment is cast to
			// ViewModel for AddChildren. The cast throws if the object is not a ViewModel.
			AddChildren(
				PhantomPower = new LedSwitchAssignerControlViewModel(),
				LimiterIn = new LedSwitchAssignerControlViewModel(),
				LimiterActive = new LedAssignerControlViewModel(),
				GainLabel = new ValueDisplayStringViewModel(),
				(ViewModel)(Gain = new CompensatedMicGainValueViewModel(signalClipFlags))
			);
		}

		/// <summary>
		/// Gain is tagged AssignableComponent, while every other member here uses
		/// AssignableCompensatedAnalogueInputControl.
		/// </summary>
		[AssignableComponent("Gain")]
		public ISelectableRealValue Gain
		{
			get => _gain;
			private set => _gain = value;
		}

		/// <summary>
		/// The second argument is "MicGain" here, where the line-level version passes "LineGain"
		/// for its label.
		/// </summary>
		[AssignableCompensatedAnalogueInputControl("GainLabel", "MicGain")]
		public ValueDisplayStringViewModel GainLabel
		{
			get => _gainLabel;
			private set => _gainLabel = value;
		}

		[AssignableCompensatedAnalogueInputControl("LimiterIn")]
		public LedSwitchAssignerControlViewModel LimiterIn
		{
			get => _limiterIn;
			private set => _limiterIn = value;
		}

		[AssignableCompensatedAnalogueInputControl("LimiterActive")]
		public LedAssignerControlViewModel LimiterActive
		{
			get => _limiterActive;
			private set => _limiterActive = value;
		}

		[AssignableCompensatedAnalogueInputControl("PhantomPower")]
		public LedSwitchAssignerControlViewModel PhantomPower
		{
			get => _phantomPower;
			private set => _phantomPower = value;
		}

	}
}
