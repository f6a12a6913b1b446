/*
 * Builds the mic-level part of an analogue input channel: a phantom power switch, a gain label and
 * a mic gain value. All three are registered as children in one AddChildren call and exposed
 * through private-set properties that serve the IChannelGainVm and IHasPhantomPower members.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.UtilsLib;

    [ScopeNamePrefix("Mic.")]
    public class AnalogueInputChannelMicViewModel : ContainerViewModel, IChannelGainVm, IHasPhantomPower
    {
        private ISelectableRealValue m_gain;
        private ValueDisplayStringViewModel m_gainLabel;
        private LedSwitchAssignerControlViewModel m_phantomPower;

        public AnalogueInputChannelMicViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // Checked here because the flags go straight into MicGainValueViewModel.
            PriroraAssert.Assert(signalClipFlags != null);

            // Each assignment expression yields the new object, so the field is set and the child
            // registered in one step; the trailing cast back to MicGainValueViewModel cannot fail
            // on an object just created as one.
            AddChildren(PhantomPower = new LedSwitchAssignerControlViewModel(),
                        GainLabel = new ValueDisplayStringViewModel(),
                        (Gain = new MicGainValueViewModel(signalClipFlags)) as MicGainValueViewModel);
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain
        {
            get => m_gain;
            private set => m_gain = value;
        }

        [AssignableControl("GainLabel", "SB_32_24.AnalogueInput.MicGain")]
        public ValueDisplayStringViewModel GainLabel
        {
            get => m_gainLabel;
            private set => m_gainLabel = value;
        }

        [AssignableControl("PhantomPower", "SB_32_24.AnalogueInput.PhantomPower")]
        public LedSwitchAssignerControlViewModel PhantomPower
        {
            get => m_phantomPower;
            private set => m_phantomPower = value;
        }
    }
}
