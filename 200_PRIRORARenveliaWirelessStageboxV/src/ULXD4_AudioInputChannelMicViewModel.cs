/*
 * Groups one mic input's gain label with its selectable gain control. Both are created once in the
 * constructor and added as children.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    public class ULXD4_AudioInputChannelMicViewModel : ContainerViewModel, IChannelGainVm
    {
        internal ULXD4_AudioInputChannelMicViewModel()
        {
            // The assignment expression has the interface type of Gain, so it is cast back to the
            // concrete view model it holds.
            AddChildren(
                GainLabel = new ValueDisplayStringViewModel(),
                (Gain = new ULXD4_AudioInputChannelMicGainViewModel()) as ULXD4_AudioInputChannelMicGainViewModel);
        }

        [AssignableControl("GainLabel", "RenveliaWirelessStagebox.AudioInput.MicGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }
    }
}
