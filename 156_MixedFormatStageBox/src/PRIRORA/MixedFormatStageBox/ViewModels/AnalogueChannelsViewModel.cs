/*
 * Builds the analogue input and output channel view models of one device and exposes them as
 * read-only observable collections, together with a shared clip indicator and the currently
 * selected input and output channel. The constructor numbers channels from 1 and chooses one of
 * three input view model kinds for each channel. It then registers every channel as a child
 * container. The selection properties raise change notification only when a different reference is
 * assigned, and SetSelectedChannel can clear either selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    // used for both input and output channels
    public class AnalogueChannelsViewModel : ContainerViewModel, IChannelsVm, IHasChannelSignalLevels
    {
        /// <summary>
        /// With the default counts of zero both collections are empty; a null analogueInputsWithMic
        /// means no input gets a mic view model.
        /// </summary>
        public AnalogueChannelsViewModel(ushort analogueInputCount = 0, ushort analogueOutputCount = 0,
            ushort[] analogueInputsWithMic = null, bool lineOnlyInputsHaveGain = false)
        {
            AddChildren(anySignalClipped = new LedAssignerControlViewModel());
            var inputsWithMic = new List<AnalogueInputChannelWithMicViewModel>();
            var inputsWithLineGain = new List<AnalogueInputChannelWithLineGainViewModel>();
            var inputsWithoutMic = new List<AnalogueInputChannelWithoutMicViewModel>();
            var inputCollection = new ObservableCollection<IChannelVm>();
            // Select is lazy, so the three typed lists are filled only while this sequence is
            // enumerated into inputCollection; they must not be read before this statement.
            // Example: 4 inputs, mic array {1, 2}, lineOnlyInputsHaveGain true gives channels 1
            // and 2 with mic, 3 and 4 with line gain.
            inputCollection.AddRange(Enumerable.Range(1, analogueInputCount).Select<int, IChannelVm>(channelNumber =>
            {
                // The mic list is checked first, so a channel listed there gets a mic view model
                // even when lineOnlyInputsHaveGain is true; numbers above analogueInputCount never
                // match.
                if (analogueInputsWithMic != null && Array.Exists(analogueInputsWithMic, e => { return e == channelNumber; }))
                {
                    var res = new AnalogueInputChannelWithMicViewModel { ChannelNumber = channelNumber };
                    inputsWithMic.Add(res);

                    return res;
                }

                if (lineOnlyInputsHaveGain)
                {
                    var res = new AnalogueInputChannelWithLineGainViewModel { ChannelNumber = channelNumber };
                    inputsWithLineGain.Add(res);

                    return res;
                }

                {
                    var res = new AnalogueInputChannelWithoutMicViewModel() { ChannelNumber = channelNumber };
                    inputsWithoutMic.Add(res);

                    return res;
                }
            }));
            // Only the read-only wrapper is kept, so the channel set is fixed after construction.
            inputs = new ReadOnlyObservableCollection<IChannelVm>(inputCollection);

            var outputCollection = new ObservableCollection<IChannelVm>(Enumerable.Range(1, analogueOutputCount)
                .Select(channelNumber => { return new AnalogueOutputChannelViewModel { ChannelNumber = channelNumber }; }));
            outputs = new ReadOnlyObservableCollection<IChannelVm>(outputCollection);

            // Children are registered grouped by kind rather than in channel-number order.
            AddChildren(inputsWithMic);
            AddChildren(inputsWithLineGain);
            AddChildren(inputsWithoutMic);
            // The cast cannot fail because every output element was created as
            // AnalogueOutputChannelViewModel.
            AddChildren(outputCollection.Cast<AnalogueOutputChannelViewModel>());
        }

        #region external

        [AssignableDeviceControl(nameof(AnySignalClipped))]
        public LedAssignerControlViewModel AnySignalClipped => anySignalClipped;

        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IChannelVm> Inputs => inputs;
        [AssignableComponent("Outputs")]
        public ReadOnlyObservableCollection<IChannelVm> Outputs => outputs;


        public IChannelVm SelectedInputChannel
        {
            get => selectedInputChannel;
            set
            {
                if (value == selectedInputChannel) return;
                selectedInputChannel = value;
                OnPropertyChanged(nameof(SelectedInputChannel));
            }
        }


        public IChannelVm SelectedOutputChannel
        {
            get => selectedOutputChannel;
            set
            {
                if (value == selectedOutputChannel) return;
                selectedOutputChannel = value;
                OnPropertyChanged(nameof(SelectedOutputChannel));
            }
        }

        /// <summary>
        /// Only clears selections: with reset false nothing happens, and no channel is ever
        /// selected here.
        /// </summary>
        public void SetSelectedChannel(bool isInput, bool isOutput, bool reset)
        {
            if (isInput && reset) SelectedInputChannel = null;
            if (isOutput && reset) SelectedOutputChannel = null;
        }

        #endregion

        /// <summary>
        /// Assigned inside the first AddChildren call of the constructor.
        /// </summary>
        private readonly LedAssignerControlViewModel anySignalClipped;

        #region internal

        private readonly ReadOnlyObservableCollection<IChannelVm> inputs;
        private readonly ReadOnlyObservableCollection<IChannelVm> outputs;

        private IChannelVm selectedInputChannel;
        private IChannelVm selectedOutputChannel;
        #endregion
    }
}
