/*
 * Defines one digital output channel, mirroring the input channel without an ownership group. The
 * constructor creates the default-name label, name display, reset-name, mute and clip-flag
 * switches and a level meter, and registers all six as children. Each control carries a key under
 * SB_16_12.DigitalOutput.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("DigitalOutput.")]
    public class DigitalOutputChannelViewModel : ContainerViewModel, IOutputChannelVm
    {
        public DigitalOutputChannelViewModel()
        {
            AddChildren(DefaultName = new LabelDisplayViewModel(), Name = new ValueDisplayStringViewModel(), ResetName = new LedSwitchAssignerControlViewModel(), Mute = new LedSwitchAssignerControlViewModel(), SignalLevel = new MeterViewModel(), SignalLevelClipFlag = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// This is the scope index under the DigitalOutput. prefix. DigitalChannelsViewModel
        /// assigns it from 1 upward after construction, so the children exist before the number is
        /// set.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "SB_16_12.DigitalOutput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "SB_16_12.DigitalOutput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        [AssignableControl("ResetName", "SB_16_12.DigitalOutput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        [AssignableControl("Mute", "SB_16_12.DigitalOutput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableControl("SignalLevel", "SB_16_12.DigitalOutput.Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableControl("SignalLevelClipFlag", "SB_16_12.DigitalOutput.SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }
    }
}
