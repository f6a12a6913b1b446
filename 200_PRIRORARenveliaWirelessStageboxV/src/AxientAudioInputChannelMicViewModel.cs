/*
 * Groups a microphone gain's display label with its selectable gain control for one input channel.
 * Both are created in the constructor and added as children. It fulfils IChannelGainVm by exposing
 * the gain only through the ISelectableRealValue interface.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
// ReSharper disable UnusedMember.Global

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels {
    public class AxientAudioInputChannelMicViewModel : ContainerViewModel, IChannelGainVm
    {
        #region construction and compulsory members
        /// <summary>
        /// Constructor for AxientAudioInputChannelMicViewModel
        /// </summary>
        internal AxientAudioInputChannelMicViewModel () 
        {
            AddChildren(new ViewModel[] {
                GainLabel = new ValueDisplayStringViewModel(),
                (Gain = new AxientAudioInputChannelMicGainViewModel()) as AxientAudioInputChannelMicGainViewModel,
            });
        }

        #endregion

        [AssignableControl("GainLabel", "RenveliaWirelessStagebox.AudioInput.MicGain")]
        public ValueDisplayStringViewModel GainLabel
        {
            get => gainLabel;
            private set => gainLabel = value;
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain
        {
            get => gain;
            private set => gain = value;
        }

        private ValueDisplayStringViewModel gainLabel;
        private ISelectableRealValue gain;
    }
}
