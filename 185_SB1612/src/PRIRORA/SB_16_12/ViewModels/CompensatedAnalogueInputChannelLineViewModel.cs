/*
 * Groups the line-level gain controls for one compensated analogue input, a display label and a
 * gain value, and registers both as children. The clip-flag source passed to the constructor goes
 * straight to the line gain model.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("Line.")]
    public class CompensatedAnalogueInputChannelLineViewModel : ContainerViewModel, IChannelGainVm
    {
        public CompensatedAnalogueInputChannelLineViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            AddChildren(
                GainLabel = new ValueDisplayStringViewModel(),
                Gain      = new CompensatedLineGainValueViewModel(signalClipFlags)
            );
        }

        [AssignableControl("GainLabel", "SB_16_12.CompensatedAnalogueInput.LineGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }
    }
}
