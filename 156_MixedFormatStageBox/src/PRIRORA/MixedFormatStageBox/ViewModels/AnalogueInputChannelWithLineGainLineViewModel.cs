/*
 * Groups a line gain label with a line gain select-and-value container, both created once and
 * registered as children.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    [ScopeNamePrefix("Line.")]
    public class AnalogueInputChannelWithLineGainLineViewModel : ContainerViewModel, IChannelGainVm
    {
        public AnalogueInputChannelWithLineGainLineViewModel()
        {
            // Gain is typed as ISelectableRealValue, so the assignment expression is cast back to
            // the concrete container type before it is passed to AddChildren.
            AddChildren(GainLabel = new ValueDisplayStringViewModel(), (Gain = new AnalogueInputChannelWithLineGainLineGainViewModel()) as AnalogueInputChannelWithLineGainLineGainViewModel);
        }

        #region IChannelGainVm Members

        [AssignableAnalogueInputWithLineControl("GainLabel", "LineGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }
        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }

        #endregion
    }
}
