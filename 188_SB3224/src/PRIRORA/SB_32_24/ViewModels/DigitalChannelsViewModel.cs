/*
 * Builds the digital input and output channel lists and groups adjacent channels into input and
 * output pairs. It also tracks one selected input channel and one selected output channel for the
 * UI. The constructor has a fixed order: the channel collections are created and stored first,
 * then a private factory reads them through the owner to build the pairs. Channels and pairs are
 * all registered as children. Channel numbers and pair indexes start at 1, while list positions
 * start at 0, so the factory converts between them. The selected channels start as null until they
 * are set directly or `SelectFirstAvailableChannel` picks the first ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_32_24.ViewModels
{
    public class DigitalChannelsViewModel : ContainerViewModel,
        IRensaviaChannelsVm
    {
        /// <summary>
        /// `switches` must provide at least `digitalInputCount / 2` input entries, because each
        /// input pair indexes into `switches.Inputs`.
        /// </summary>
        public DigitalChannelsViewModel(int digitalInputCount, int digitalOutputCount, IChannelSwitchesVm switches)
        {
            // The result of `Select` is a sequence of the concrete input type; the cast views it
            // as `IChannelVm` through interface covariance so it fits the collection's element
            // type.
            var inputs = new ObservableCollection<IChannelVm>((IEnumerable<IChannelVm>)Enumerable.Range(1, digitalInputCount).
                Select(number => new DigitalInputChannelViewModel() { ChannelNumber = number }));
            RensaviaInputs = new ReadOnlyObservableCollection<IChannelVm>(inputs);

            var outputs = new ObservableCollection<IChannelVm>(Enumerable.Range(1, digitalOutputCount).
                Select(number => new DigitalOutputChannelViewModel() { ChannelNumber = number }));
            RensaviaOutputs = new ReadOnlyObservableCollection<IChannelVm>(outputs);

            // Each list is cast back to its concrete type for registration. The casts succeed
            // because both lists were filled only with these concrete types above.
            AddChildren(inputs.Cast<DigitalInputChannelViewModel>());
            AddChildren(outputs.Cast<DigitalOutputChannelViewModel>());

            // pairs
            // Create and bind DIGITAL INPUT data items.
            var pairFactory = new ChannelPairFactory()
            {
                switches = switches, owner = this
            };

            // Pairs come from integer division, so with an odd count the last channel is left out
            // of any pair; for example, 5 inputs give 2 pairs covering channels 1 to 4. The pairs
            // read RensaviaInputs and RensaviaOutputs, so those must be set before this point.
            var inputPairs = new ObservableCollection<IChannelPairVm>(Enumerable.Range(1, digitalInputCount / 2).
                Select(pairFactory.CreateInputPair));

            RensaviaInputPairs = new ReadOnlyObservableCollection<IChannelPairVm>(inputPairs);

            // Create and bind DIGITAL OUTPUT data items.
            var outputPairs = new ObservableCollection<IChannelPairVm>(Enumerable.Range(1, digitalOutputCount / 2).
                Select(pairFactory.CreateOutputPair));

            RensaviaOutputPairs = new ReadOnlyObservableCollection<IChannelPairVm>(outputPairs);

            // Pairs are registered after the channels, so children are added in the order inputs,
            // outputs, input pairs, output pairs.
            AddChildren(inputPairs.Cast<DigitalInputChannelPairViewModel>());
            AddChildren(outputPairs.Cast<DigitalOutputChannelPairViewModel>());
        }

        private ReadOnlyObservableCollection<IChannelVm> rensaviaInputs;

        [AssignableComponent(nameof(RensaviaInputs))]
        public ReadOnlyObservableCollection<IChannelVm> RensaviaInputs
        {
            get => rensaviaInputs;
            private set => rensaviaInputs = value;
        }

        private ReadOnlyObservableCollection<IChannelVm> rensaviaOutputs;

        [AssignableComponent(nameof(RensaviaOutputs))]
        public ReadOnlyObservableCollection<IChannelVm> RensaviaOutputs
        {
            get => rensaviaOutputs;
            private set => rensaviaOutputs = value;
        }

        private ReadOnlyObservableCollection<IChannelPairVm> rensaviaInputPairs;
        [AssignableComponent(nameof(RensaviaInputPairs))]
        public ReadOnlyObservableCollection<IChannelPairVm> RensaviaInputPairs
        {
            get => rensaviaInputPairs;
            private set => rensaviaInputPairs = value;
        }

        private ReadOnlyObservableCollection<IChannelPairVm> rensaviaOutputPairs;
        [AssignableComponent(nameof(RensaviaOutputPairs))]
        public ReadOnlyObservableCollection<IChannelPairVm> RensaviaOutputPairs 
        { 
            get => rensaviaOutputPairs;
            private set => rensaviaOutputPairs = value;
        }

        private IChannelVm selectedInputChannel;

        public IChannelVm SelectedInputChannel
        {
            get => selectedInputChannel;
            set
            {
                // Setting the same instance again returns early, so no change notification is
                // raised.
                if (value == selectedInputChannel) return;
                selectedInputChannel = value;
                OnPropertyChanged();
            }
        }

        private IChannelVm selectedOutputChannel;

        public IChannelVm SelectedOutputChannel
        {
            get => selectedOutputChannel;
            set
            {
                if (value == selectedOutputChannel) return;
                selectedOutputChannel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each flag is handled independently, so both can apply in one call. An empty channel list
        /// sets that selection to null, and the `?.` also yields null if the collection is unset.
        /// </summary>
        public void SelectFirstAvailableChannel(bool isInput, bool isOutput)
        {
            if (isInput)
                SelectedInputChannel = RensaviaInputs?.FirstOrDefault();
            if (isOutput)
                SelectedOutputChannel = RensaviaOutputs?.FirstOrDefault();
        }

        /// <summary>
        /// `owner` and `switches` are set by the object initializer before the factory's methods
        /// are used as `Select` callbacks. Each pair is created while the `ObservableCollection`
        /// constructor enumerates the query.
        /// </summary>
        private sealed class ChannelPairFactory
        {
            public DigitalChannelsViewModel owner;
            public IChannelSwitchesVm switches;

            /// <summary>
            /// Pair `index` 1 uses list positions 0 and 1, which hold channels 1 and 2; pair 3 uses
            /// positions 4 and 5. Its switch comes from `switches.Inputs[index - 1]`, and `Index`
            /// is set to the 1-based value.
            /// </summary>
            internal DigitalInputChannelPairViewModel CreateInputPair(int index) => new DigitalInputChannelPairViewModel(owner.RensaviaInputs[index * 2 - 2], owner.RensaviaInputs[index * 2 - 1],
                switches.Inputs[index - 1], 24)
            { Index = index };

            /// <summary>
            /// Output pairs get only their two channels: no switch entry, no extra argument and no
            /// `Index` assignment.
            /// </summary>
            internal DigitalOutputChannelPairViewModel CreateOutputPair(int index) => new DigitalOutputChannelPairViewModel(owner.RensaviaOutputs[index * 2 - 2], owner.RensaviaOutputs[index * 2 - 1]);
        }
    }
}
