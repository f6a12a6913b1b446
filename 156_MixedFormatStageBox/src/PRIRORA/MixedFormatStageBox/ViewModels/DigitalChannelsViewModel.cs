/*
 * Builds numbered digital input and output channel view models from two counts given at
 * construction, then groups consecutive channels into pairs. Both the channels and the pairs are
 * exposed as read-only observable collections and registered as children of the container. The
 * collections are fixed after the constructor: the writable observable collections are held only
 * in locals, so nothing here can add or remove items later. The class also tracks one selected
 * input channel and one selected output channel, each raising a property-changed notification when
 * the selection changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    public class DigitalChannelsViewModel : ContainerViewModel, IRensaviaChannelsVm
    {
        /// <summary>
        /// Backing fields for the two selection properties. Both start null until a setter or
        /// SelectFirstAvailableChannel assigns them.
        /// </summary>
        private IChannelVm selectedInputChannel;
        private IChannelVm selectedOutputChannel;

        [UsedImplicitly, AssignableComponent("RensaviaInputs")] public ReadOnlyObservableCollection<IChannelVm> RensaviaInputs { get; private set; }
        [UsedImplicitly, AssignableComponent("RensaviaOutputs")] public ReadOnlyObservableCollection<IChannelVm> RensaviaOutputs { get; private set; }

        [UsedImplicitly, AssignableComponent("RensaviaInputPairs")] public ReadOnlyObservableCollection<IChannelPairVm> RensaviaInputPairs { get; private set; }
        [UsedImplicitly, AssignableComponent("RensaviaOutputPairs")] public ReadOnlyObservableCollection<IChannelPairVm> RensaviaOutputPairs { get; private set; }

        public DigitalChannelsViewModel(ushort digitalInputCount, ushort digitalOutputCount)
        {
            // Channel numbers run from 1 up to the count, so a count of 3 gives channels 1, 2 and
            // 3. A count of zero gives an empty collection.
            var rensaviaInputsObserv = new ObservableCollection<IChannelVm>(Enumerable.Range(1, digitalInputCount).Select(i => new DigitalInputChannelViewModel { ChannelNumber = i }));
            RensaviaInputs = new ReadOnlyObservableCollection<IChannelVm>(rensaviaInputsObserv);
            var rensaviaOutputObserv = new ObservableCollection<IChannelVm>(Enumerable.Range(1, digitalOutputCount).Select(i => new DigitalOutputChannelViewModel { ChannelNumber = i }));
            RensaviaOutputs = new ReadOnlyObservableCollection<IChannelVm>(rensaviaOutputObserv);

            // Cast cannot fail here, because every element was created as this concrete type just
            // above.
            AddChildren(rensaviaInputsObserv.Cast<DigitalInputChannelViewModel>());
            AddChildren(rensaviaOutputObserv.Cast<DigitalOutputChannelViewModel>());

            // The inputs must be built before this line, because CreateInputPair reads RensaviaInputs.
            // An odd count leaves the last channel without a pair: for example 5 inputs give 2
            // pairs, built from channels 1-2 and 3-4.
            var rensaviaInputPairsObserv = new ObservableCollection<IChannelPairVm>(Enumerable.Range(1, (digitalInputCount / 2)).Select(CreateInputPair));
            RensaviaInputPairs = new ReadOnlyObservableCollection<IChannelPairVm>(rensaviaInputPairsObserv);
            var rensaviaOutputPairObserv = new ObservableCollection<IChannelPairVm>(Enumerable.Range(1, (digitalOutputCount / 2)).Select(CreateOutputPair));
            RensaviaOutputPairs = new ReadOnlyObservableCollection<IChannelPairVm>(rensaviaOutputPairObserv);

            AddChildren(rensaviaInputPairsObserv.Cast<DigitalInputChannelPairViewModel>());
            AddChildren(rensaviaOutputPairObserv.Cast<DigitalOutputChannelPairViewModel>());
        }

        /// <summary>
        /// ReferenceEquals skips the notification when the same instance is assigned again. The
        /// value is not checked against either collection, so any channel, or null, is accepted.
        /// </summary>
        public IChannelVm SelectedInputChannel { get => selectedInputChannel; set { if (ReferenceEquals(value, selectedInputChannel)) { return; } selectedInputChannel = value; OnPropertyChanged(nameof(SelectedInputChannel)); } }
        public IChannelVm SelectedOutputChannel { get => selectedOutputChannel; set { if (ReferenceEquals(value, selectedOutputChannel)) { return; } selectedOutputChannel = value; OnPropertyChanged(nameof(SelectedOutputChannel)); } }
        /// <summary>
        /// When a side has no channels, FirstOrDefault returns null and clears that selection. A
        /// false flag leaves that side's selection as it was.
        /// </summary>
        public void SelectFirstAvailableChannel(bool isInput, bool isOutput)
        {
            if (isInput)    { SelectedInputChannel = RensaviaInputs?.FirstOrDefault(); }
            if (isOutput)   { SelectedOutputChannel = RensaviaOutputs?.FirstOrDefault(); }
        }

        /// <summary>
        /// Pair n takes the zero-based elements 2n-2 and 2n-1. For example, pair 3 joins elements 4
        /// and 5, which are channels 5 and 6, and gets an Index of 3. Pair indexes therefore start
        /// at 1, like channel numbers.
        /// </summary>
        private DigitalInputChannelPairViewModel CreateInputPair(int itemCount) => new DigitalInputChannelPairViewModel(RensaviaInputs[(itemCount * 2) - 2], RensaviaInputs[(itemCount * 2) - 1]) { Index = itemCount };
        private DigitalOutputChannelPairViewModel CreateOutputPair(int itemCount) => new DigitalOutputChannelPairViewModel(RensaviaOutputs[(itemCount * 2) - 2], RensaviaOutputs[(itemCount * 2) - 1]) { Index = itemCount };
    }
}
