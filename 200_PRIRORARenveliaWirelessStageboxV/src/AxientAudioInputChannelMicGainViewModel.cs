/*
 * Pairs a selection switch with a real-valued gain control for one input channel's microphone,
 * exposed through ISelectableRealValue. Both controls are created in the internal constructor and
 * added as children. They carry the assigner names "Select" and "Gain".
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    public class AxientAudioInputChannelMicGainViewModel: ContainerViewModel, ISelectableRealValue
    {
        #region construction and compulsory members
        /// <summary>
        /// Constructor for AxientAudioInputChannelMicGainViewModel
        /// </summary>
        internal AxientAudioInputChannelMicGainViewModel () 
        {
            // The assignments inside the array initializer both store each control in its property
            // and list it as a child, so the two always refer to the same instances.
            AddChildren(new ViewModel[] {
                SelectViewModel = new LedSwitchAssignerControlViewModel(),
                RealValueViewModel = new RealAssignerControlViewModel()
            });

        }

        #endregion

        #region external members 
        [AssignableControl("Select")]
        public LedSwitchAssignerControlViewModel SelectViewModel
        {
            get => selectViewModel;
            private set => selectViewModel = value;
        }

        /// <summary>
        /// This gain has no second value, so this ISelectableRealValue member always returns null
        /// and callers must allow for that.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel => null;

        [AssignableControl("Gain", "RenveliaWirelessStagebox.AudioInput.MicGain")]
        public RealAssignerControlViewModel RealValueViewModel
        {
            get => realValueViewModel;
            private set => realValueViewModel = value;
        }
        #endregion

        #region local members 
        private LedSwitchAssignerControlViewModel selectViewModel;
        private RealAssignerControlViewModel realValueViewModel;
        #endregion
    }
}
