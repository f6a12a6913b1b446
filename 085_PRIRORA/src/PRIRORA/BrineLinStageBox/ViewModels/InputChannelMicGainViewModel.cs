/*
 * Pairs an LED select switch with a real-valued control for one microphone gain and registers both
 * as children. Only the real value is tagged for assignment, as control "Value" with the function
 * name "MP8R.MicGain". It provides no secondary real value.
 */
using PRIRORA.BrineLinStageBox.ViewModels.Annotations;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.BrineLinStageBox.ViewModels
{
    public class InputChannelMicGainViewModel : ContainerViewModel, ISelectableRealValue
    {
        readonly RealAssignerControlViewModel realValue;
        readonly LedSwitchAssignerControlViewModel select;

        public InputChannelMicGainViewModel()
        {
            AddChildren(new ViewModel[]
            {
                select = new LedSwitchAssignerControlViewModel(),
                realValue = new RealAssignerControlViewModel(),
            });
        }

        [MP8R_AssignableParameter("Value", "MicGain")]
        public RealAssignerControlViewModel RealValueViewModel => realValue;

        public LedSwitchAssignerControlViewModel SelectViewModel => select;

        public RealAssignerControlViewModel SecondaryRealValueViewModel => null;
    }
}
