/*
 * Holds the controls of one analogue output channel: a default name, an editable name, a reset
 * switch, a level meter, a clip flag and a mute switch. It only creates and registers these as
 * children. Unlike the input channel, it has no gain, mode selection or ownership, and it wires no
 * events.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("AnalogueOutput.")]
    public class AnalogueOutputChannelViewModel : ContainerViewModel, IOutputChannelVm
    {
        public AnalogueOutputChannelViewModel()
        {
            // Each control is created once here; the properties have private setters, so these
            // instances stay for the object's lifetime.
            AddChildren(DefaultName = new LabelDisplayViewModel(),
                Name = new ValueDisplayStringViewModel(),
                ResetName = new LedSwitchAssignerControlViewModel(),
                SignalLevel = new MeterViewModel(),
                SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// Nothing in this class sets ChannelNumber, so it stays 0 until a caller assigns it.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "SB_16_12.AnalogueOutput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "SB_16_12.AnalogueOutput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        [AssignableControl("ResetName", "SB_16_12.AnalogueOutput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        [AssignableControl("SignalLevel", "SB_16_12.AnalogueOutput.Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableControl("SignalLevelClipFlag", "SB_16_12.AnalogueOutput.SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

        [AssignableControl("Mute", "SB_16_12.AnalogueOutput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }
    }
}
