/*
 * Pairs a select switch with a real-valued gain control for one mic input. Both controls are
 * created once in the constructor and added as children.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    public class ULXD4_AudioInputChannelMicGainViewModel : ContainerViewModel, ISelectableRealValue
    {
        internal ULXD4_AudioInputChannelMicGainViewModel()
        {
            AddChildren( 
                SelectViewModel = new LedSwitchAssignerControlViewModel(),                
                RealValueViewModel = new RealAssignerControlViewModel());
        }

        [AssignableControl("Select", null)]
        public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

        /// <summary>
        /// This gain has no secondary value, so the interface member always returns null, and
        /// callers must allow for that.
        /// </summary>
        public RealAssignerControlViewModel SecondaryRealValueViewModel { get { return null; } }

        [AssignableControl("Gain", "RenveliaWirelessStagebox.AudioInput.MicGain")]
        public RealAssignerControlViewModel RealValueViewModel { get; private set; }
    }
}
