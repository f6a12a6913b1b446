/*
 * Models one input channel: a default-name label, an editable name, a reset-name switch, a pad
 * switch and a microphone section, all registered as children under the "Input." scope prefix.
 * ChannelsViewModel sets ChannelNumber right after construction, and that number identifies the
 * channel's scope. The last three properties forward into the microphone section, which is created
 * in the constructor and never replaced.
 */
using PRIRORA.BrineLinStageBox.ViewModels.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.BrineLinStageBox.ViewModels
{
    [ScopeNamePrefix("Input.")]
    public class InputChannelViewModel : ContainerViewModel, IInputChannelVm
    {
        int channelNumber;
        readonly LabelDisplayViewModel defaultName;
        readonly ValueDisplayStringViewModel name;
        readonly LedSwitchAssignerControlViewModel resetName;
        readonly IChannelGainVm mic;
        readonly LedSwitchAssignerControlViewModel padEnable;

        public InputChannelViewModel()
        {
            AddChildren(new ViewModel[]
            {
                defaultName = new LabelDisplayViewModel(),
                name = new ValueDisplayStringViewModel(),
                resetName = new LedSwitchAssignerControlViewModel(),
                padEnable = new LedSwitchAssignerControlViewModel(),
                (mic = new InputChannelMicViewModel()) as InputChannelMicViewModel
            });
        }

        /// <summary>
        /// The setter raises no property change, so the number is meant to be set once, as the
        /// object initializer does.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get { return channelNumber; }
            set { channelNumber = value; }
        }

        [MP8R_AssignableParameter("DefaultName")]
        public LabelDisplayViewModel DefaultName => defaultName;

        [MP8R_AssignableParameter("Name")]
        public ValueDisplayStringViewModel Name => name;
        /// <summary>
        /// Unlike its neighbours, this switch carries no assignment tag, so it gets no assignable
        /// function.
        /// </summary>
        public LedSwitchAssignerControlViewModel ResetName => resetName;

        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel => mic;

        [MP8R_AssignableParameter("Pad")]
        public LedSwitchAssignerControlViewModel PadEnable => padEnable;

        /// <summary>
        /// Returns the Value of the gain's real-value control, reached through the microphone
        /// section's Gain.
        /// </summary>
        public RealValueViewModel RealValVm => MicViewModel?.Gain.RealValueViewModel.Value;

        public ISelectableRealValue CurrentGain => MicViewModel?.Gain;

        public ValueDisplayStringViewModel CurrentGainLabel => MicViewModel?.GainLabel;
    }
}
