/*
 * Builds the line-level gain part of an analogue input channel: a gain label and a line gain
 * value, both registered as children of this container and exposed read-only through the
 * IChannelGainVm members.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.UtilsLib;

    [ScopeNamePrefix("Line.")]
    public class AnalogueInputChannelLineViewModel : ContainerViewModel, IChannelGainVm
    {
        private ValueDisplayStringViewModel m_gainLabel;
        private ISelectableRealValue m_gain;

        public AnalogueInputChannelLineViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // The clip flags are handed straight to the gain value, so a null source is rejected
            // before anything is built.
            PriroraAssert.Assert(signalClipFlags != null);

            // The cast recovers the concrete instance just stored in Gain, so it is never null
            // here.
            AddChildren(GainLabel = new ValueDisplayStringViewModel(),
                        (Gain = new LineGainValueViewModel(signalClipFlags)) as LineGainValueViewModel);
        }

        [AssignableControl("GainLabel", "SB_32_24.AnalogueInput.LineGain")]
        public ValueDisplayStringViewModel GainLabel
        {
            get => m_gainLabel;
            private set => m_gainLabel = value;
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain
        {
            get => m_gain;
            private set => m_gain = value;
        }
    }
}
