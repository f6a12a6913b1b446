/*
 * Builds the channel list model for a device: the constructor creates three shared indicator and
 * switch controls, then one numbered analogue input and output model per requested channel, and
 * registers all of them as children of the container. The channel lists are exposed read-only. The
 * selected input and output channels raise change notifications, and SetSelectedChannel can clear
 * either selection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    public class ChannelsViewModel : ContainerViewModel, IChannelsVm, IHasChannelAttentions, IHasChannelSignalLevels
    {
        public ChannelsViewModel(
            int analogueInputCount = 0,
            int analogueOutputCount = 0
            )
        {
            AddChildren(
                AnySignalClipped = new LedAssignerControlViewModel(),
                ClearAllChannelAttentions = new LedSwitchAssignerControlViewModel(),
                AnyAttentionEngaged = new LedAssignerControlViewModel()
            );

            // Channel numbers start at 1, so a count of 3 yields channels 1, 2 and 3. The default
            // count of 0 gives an empty list, and a negative count makes Enumerable.Range throw.
            var inputs = new ObservableCollection<IChannelVm>(
                Enumerable.Range(1, analogueInputCount)
                          .Select(_ => new AnalogueInputChannelViewModel {ChannelNumber = _}));
            // The writable collection is held only in a local, so users of Inputs can observe the
            // list but cannot add or remove channels through it.
            Inputs = new ReadOnlyObservableCollection<IChannelVm>(inputs);

            var outputs = new ObservableCollection<IChannelVm>(
                Enumerable.Range(1, analogueOutputCount)
                          .Select(_ => new AnalogueOutputChannelViewModel {ChannelNumber = _}));
            Outputs = new ReadOnlyObservableCollection<IChannelVm>(outputs);

            // These casts cannot fail because every element was created as that concrete type just
            // above.
            AddChildren(inputs.Cast<AnalogueInputChannelViewModel>());
            AddChildren(outputs.Cast<AnalogueOutputChannelViewModel>());
        }

        [AssignableControl("AnySignalClipped", "SB_16_12.DeviceA.AnySignalClipped")]
        public LedAssignerControlViewModel AnySignalClipped { get; private set; }

        [AssignableControl("AttentionClearAll", "SB_16_12.DeviceA.AttentionClearAll")]
        public LedSwitchAssignerControlViewModel ClearAllChannelAttentions { get; private set; }

        [AssignableControl("AnyAttentionEngaged", "SB_16_12.DeviceA.AnyAttentionEngaged")]
        public LedAssignerControlViewModel AnyAttentionEngaged { get; private set; }

        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IChannelVm> Inputs { get; private set; }

        [AssignableComponent("Outputs")]
        public ReadOnlyObservableCollection<IChannelVm> Outputs { get; private set; }

        public IChannelVm SelectedInputChannel
        {
            get => _selectedInputChannel;
            set
            {
                // Reference comparison skips the notification when the same channel, or null
                // again, is assigned.
                if (value == _selectedInputChannel)
                    return;
                _selectedInputChannel = value;
                OnPropertyChanged(nameof(SelectedInputChannel));
            }
        }

        public IChannelVm SelectedOutputChannel
        {
            get => _selectedOutputChannel;
            set
            {
                if (value == _selectedOutputChannel)
                    return;
                _selectedOutputChannel = value;
                OnPropertyChanged(nameof(SelectedOutputChannel));
            }
        }

        private IChannelVm _selectedInputChannel;
        private IChannelVm _selectedOutputChannel;

        /// <summary>
        /// Only ever clears selections. With reset false nothing changes, and with both flags true
        /// both selections become null, each raising its own notification if it was not already
        /// null.
        /// </summary>
        public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
        {
            if (isInput && reset) SelectedInputChannel = null;
            if (isOutput && reset) SelectedOutputChannel = null;
        }
    }
}
