/*
 * Describes one analogue input channel that has line gain. It holds its name controls, ownership,
 * mute, level meter and clip flags, and a nested line container carrying the gain. Every part is
 * created once and registered as a child in the constructor. AnalogueChannelsViewModel then sets
 * ChannelNumber. The gain-related properties at the end read through the line container, so they
 * always reflect whatever that container holds.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    [ScopeNamePrefix("AnalogueInput.")]
    public class AnalogueInputChannelWithLineGainViewModel : ContainerViewModel, IOwnable, IInputChannelVm, IHasLineGain
    {
        public AnalogueInputChannelWithLineGainViewModel()
        {
            // Ownership and LineViewModel are interface-typed properties, so their assignments are
            // cast back to a concrete container type for AddChildren.
            AddChildren(DefaultName = new LabelDisplayViewModel(), Name = new ValueDisplayStringViewModel(), ResetName = new LedSwitchAssignerControlViewModel(), (Ownership = new AnalogueInputChannelWithLineGainOwnershipViewModel()) as ContainerViewModel, Mute = new LedSwitchAssignerControlViewModel(), SignalLevel = new MeterViewModel(), SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(), (LineViewModel = new AnalogueInputChannelWithLineGainLineViewModel()) as AnalogueInputChannelWithLineGainLineViewModel, UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel());
        }
        /// <summary>
        /// Set from outside after construction, starting at 1 in AnalogueChannelsViewModel, and
        /// marked as the scope index of this channel.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }
        [AssignableAnalogueInputWithLineControl("DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }
        [AssignableAnalogueInputWithLineControl("Name")]
        public ValueDisplayStringViewModel Name { get; private set; }
        [AssignableAnalogueInputWithLineControl("ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }
        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }
        [AssignableAnalogueInputWithLineControl("Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }
        [AssignableAnalogueInputWithLineControl("SignalLevel", "Level")]
        public MeterViewModel SignalLevel { get; private set; }
        [AssignableAnalogueInputWithLineControl("SignalLevelClipFlag", "LevelClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }
        /// <summary>
        /// The first attribute name differs from the property name, unlike the other flags here.
        /// </summary>
        [AssignableAnalogueInputWithLineControl("SignalClipFlag", "UncompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get; private set; }
        [AssignableComponent("Line")]
        public IChannelGainVm LineViewModel { get; private set; }

        /// <summary>
        /// Reaches the value three levels down: line container, its gain, then that gain's value
        /// control.
        /// </summary>
        public RealValueViewModel RealValVm => LineViewModel.Gain.RealValueViewModel.Value;
		public ISelectableRealValue CurrentGain => LineViewModel.Gain;
		public ValueDisplayStringViewModel CurrentGainLabel => LineViewModel.GainLabel;
    }
}
