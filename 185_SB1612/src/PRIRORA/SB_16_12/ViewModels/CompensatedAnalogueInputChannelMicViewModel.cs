/*
 * Groups the mic-level controls for one compensated analogue input: a phantom power switch, a gain
 * label and a gain value, all registered as children on construction. The clip-flag source passed
 * in goes only to the mic gain model. The Mic. scope prefix sets this group apart from the line
 * group, which uses the same member names.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("Mic.")]
    public class CompensatedAnalogueInputChannelMicViewModel : ContainerViewModel, IChannelGainVm, IHasPhantomPower
    {
        public CompensatedAnalogueInputChannelMicViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            AddChildren(
                PhantomPower = new LedSwitchAssignerControlViewModel(),
                GainLabel    = new ValueDisplayStringViewModel(),
                Gain         = new CompensatedMicGainValueViewModel(signalClipFlags)
            );
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }

        [AssignableControl("GainLabel", "SB_16_12.CompensatedAnalogueInput.MicGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableControl("PhantomPower", "SB_16_12.CompensatedAnalogueInput.PhantomPower")]
        public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }
    }
}
