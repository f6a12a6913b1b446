/*
 * Groups the mic-mode controls of one analogue input channel: a phantom power switch, a gain label
 * and a mic gain value built from the channel's clip flags. All three are registered as children
 * of this container, and the channel selects this group for gain whenever its mode name is "Mic".
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("Mic.")]
    public class AnalogueInputChannelMicViewModel : ContainerViewModel, IChannelGainVm, IHasPhantomPower
    {
        public AnalogueInputChannelMicViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // The flags object is handed straight to MicGainValueViewModel, so it must exist
            // before that child is built.
            PriroraAssert.Assert(signalClipFlags != null);

            // Gain is typed as the interface, so its assignment is cast back to the concrete type
            // before it is passed to AddChildren.
            AddChildren(PhantomPower = new LedSwitchAssignerControlViewModel(),
                GainLabel = new ValueDisplayStringViewModel(),
                (MicGainValueViewModel) (Gain = new MicGainValueViewModel(signalClipFlags)));
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }

        [AssignableControl("GainLabel", "SB_16_12.AnalogueInput.MicGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableControl("PhantomPower", "SB_16_12.AnalogueInput.PhantomPower")]
        public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }
    }
}
