/*
 * Groups the mic-specific controls of an analogue input, meaning phantom power, a gain label and a
 * mic gain select-and-value container. All are created once and registered as children. It serves
 * both as the channel's gain container and as its phantom power source.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    [ScopeNamePrefix("Mic.")]
    public class AnalogueInputChannelWithMicMicViewModel : ContainerViewModel, IChannelGainVm, IHasPhantomPower
    {
        public AnalogueInputChannelWithMicMicViewModel()
        {
            // Gain is typed as ISelectableRealValue, so the assignment is cast back to the
            // concrete type for AddChildren.
            AddChildren(PhantomPower = new LedSwitchAssignerControlViewModel(), GainLabel = new ValueDisplayStringViewModel(), (Gain = new AnalogueInputChannelWithMicMicGainViewModel()) as AnalogueInputChannelWithMicMicGainViewModel);
        }
        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }
        [AssignableAnalogueInputWithMicControl("GainLabel", "MicGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }
        [AssignableAnalogueInputWithMicControl(nameof(PhantomPower))]
        public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }
    }
}
