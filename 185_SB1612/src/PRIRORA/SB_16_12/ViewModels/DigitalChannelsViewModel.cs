/*
 * Builds the view models for a device's digital channels. It creates one view model per input
 * channel and one per output channel, numbered from 1, and exposes each set through a read-only
 * collection. It then builds pair view models that group neighbouring channels two at a time.
 * Every channel and every pair is registered as a child of this container. It also holds one
 * selected input channel and one selected output channel, and raises a change notification only
 * when the selected instance actually changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    public class DigitalChannelsViewModel : ContainerViewModel, IRensaviaChannelsVm
    {
        private IChannelVm selectedInputChannel;
        private IChannelVm selectedOutputChannel;

        public DigitalChannelsViewModel(int digitalInputCount, int digitalOutputCount)
        {
            // Channel numbers run from 1 to digitalInputCount, so a count of zero gives an empty
            // collection and a negative count makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            var ins = new ObservableCollection<IChannelVm>(Enumerable.Range(1, digitalInputCount).Select(channelNumber => new DigitalInputChannelViewModel { ChannelNumber = channelNumber }));

            RensaviaInputs = new ReadOnlyObservableCollection<IChannelVm>(ins);

            var outs = new ObservableCollection<IChannelVm>(Enumerable.Range(1, digitalOutputCount).Select(channelNumber => new DigitalOutputChannelViewModel { ChannelNumber = channelNumber }));

            RensaviaOutputs = new ReadOnlyObservableCollection<IChannelVm>(outs);

            // The Cast calls succeed because every element was created as the concrete input or
            // output channel type just above.
            AddChildren(ins.Cast<DigitalInputChannelViewModel>());
            AddChildren(outs.Cast<DigitalOutputChannelViewModel>());

            // The pairs must be built after RensaviaInputs and RensaviaOutputs are assigned, because
            // CreateInputPair and CreateOutputPair index into those collections.
            var inputPairs = new ObservableCollection<IChannelPairVm>(Enumerable.Range(1, digitalInputCount / 2).Select(CreateInputPair));

            RensaviaInputPairs = new ReadOnlyObservableCollection<IChannelPairVm>(inputPairs);

            var outputPairs = new ObservableCollection<IChannelPairVm>(Enumerable.Range(1, digitalOutputCount / 2).Select(CreateOutputPair));

            RensaviaOutputPairs = new ReadOnlyObservableCollection<IChannelPairVm>(outputPairs);

            AddChildren(inputPairs.Cast<DigitalInputChannelPairViewModel>());
            AddChildren(outputPairs.Cast<DigitalOutputChannelPairViewModel>());
        }

        [AssignableComponent("RensaviaInputs")]
        public ReadOnlyObservableCollection<IChannelVm> RensaviaInputs { get; private set; }

        [AssignableComponent("RensaviaOutputs")]
        public ReadOnlyObservableCollection<IChannelVm> RensaviaOutputs { get; private set; }

        [AssignableComponent("RensaviaInputPairs")]
        public ReadOnlyObservableCollection<IChannelPairVm> RensaviaInputPairs { get; private set; }

        [AssignableComponent("RensaviaOutputPairs")]
        public ReadOnlyObservableCollection<IChannelPairVm> RensaviaOutputPairs { get; private set; }

        public IChannelVm SelectedInputChannel
        {
            get { return selectedInputChannel; }
            set
            {
                // The interface comparison is by reference, so assigning the same instance again
                // raises no notification.
                if (value == selectedInputChannel)
                {
                    return;
                }

                selectedInputChannel = value;

                OnPropertyChanged(nameof(SelectedInputChannel));
            }
        }

        public IChannelVm SelectedOutputChannel
        {
            get { return selectedOutputChannel; }
            set
            {
                if (value == selectedOutputChannel)
                {
                    return;
                }

                selectedOutputChannel = value;

                OnPropertyChanged(nameof(SelectedOutputChannel));
            }
        }

        /// <summary>
        /// A false flag leaves that side's selection as it is, and an empty collection sets the
        /// selection to null through FirstOrDefault.
        /// </summary>
        public void SelectFirstAvailableChannel(bool isInput, bool isOutput)
        {
            if (isInput)
            {
                SelectedInputChannel = RensaviaInputs?.FirstOrDefault();
            }

            if (isOutput)
            {
                SelectedOutputChannel = RensaviaOutputs?.FirstOrDefault();
            }
        }

        /// <summary>
        /// The pair index is 1-based, so pair k takes list positions 2k-2 and 2k-1. For example,
        /// index 3 takes positions 4 and 5, which are channel numbers 5 and 6. Index is also set
        /// here because it is the input pair's scope index.
        /// </summary>
        private DigitalInputChannelPairViewModel CreateInputPair(int index) => new DigitalInputChannelPairViewModel(RensaviaInputs[index * 2 - 2], RensaviaInputs[index * 2 - 1]) { Index = index };

        /// <summary>
        /// Output pairs use the same position arithmetic but get no Index, because their type has
        /// none.
        /// </summary>
        private DigitalOutputChannelPairViewModel CreateOutputPair(int index) => new DigitalOutputChannelPairViewModel(RensaviaOutputs[index * 2 - 2], RensaviaOutputs[index * 2 - 1]);
    }
}
