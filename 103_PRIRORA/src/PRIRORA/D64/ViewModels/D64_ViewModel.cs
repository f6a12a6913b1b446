/*
 * Models a D64 stage box with 64 Rensavia inputs and 64 outputs, two PSUs and one temperature
 * sensor, which the constructor creates and adds as children. Each component is exposed through a
 * property marked as an assignable component. A sample rate handler enables or disables the
 * channel pairs in the Rensavia channels view model according to the current rate.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PRIRORA.MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.D64.ViewModels
{
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoD64.")]
    [DeviceClassification("D64", false)]
    public class D64_ViewModel : MixedFormatStageBoxViewModel, IOwnable, INotifyPropertyChanged, IHasPsus, IHasRensaviaChannels
    {
        private IOwnership _ownership;
        private IRensaviaChannelsVm _rensaviaChannels;
        private ReadOnlyObservableCollection<PsuViewModel> _psus;
        private ReadOnlyObservableCollection<TemperatureSensorViewModel> _temperatureSensors;

        public D64_ViewModel()
            : this(64, 64)
        {

        }
        private D64_ViewModel(ushort rensaviaInputCount, ushort rensaviaOutputCount)
        {
            // Subscribed before children exist; the handler reads RensaviaChannels, so it must not fire
            // until the constructor finishes.
            SampleRate.ValueChanged += FormatActivatorAndAddCommand;

            // Two PSUs and one temperature sensor are built, each numbered from the index that the
            // factory lambda receives.
            Psus = BuildCollection(2, i => new PsuViewModel { Number = i });
            TemperatureSensors = BuildCollection(1, i => new TemperatureSensorViewModel { Number = i });

            AddChildren(Psus);
            AddChildren(TemperatureSensors);

            // Each assignment expression yields the interface-typed property value, so the as-cast
            // restores the concrete type to fit the ViewModel array.
            AddChildren(new ViewModel[]
            {
                (Ownership = new DeviceOwnershipViewModel()) as DeviceOwnershipViewModel,
                (RensaviaChannels = new DigitalChannelsViewModel(rensaviaInputCount, rensaviaOutputCount)) as DigitalChannelsViewModel,
            });
        }
        /// <summary>
        /// Walks the input pairs and then the output pairs, and leaves any pair that is not one of
        /// the digital pair types unchanged.
        /// </summary>
        private void FormatActivatorAndAddCommand(object sender, EventArgs e)
        {
            // Re-evaluated on every sample rate change, so leaving 96 kHz re-enables every pair.
            foreach (var pair in RensaviaChannels.RensaviaInputPairs)
            {
                // At 96 kHz only pairs with Index up to half the count stay enabled; e.g. with
                // 64 pairs, Index 32 stays on and 33 goes off, assuming indices start at 1.
                if (pair is DigitalInputChannelPairViewModel channelPair)
                    channelPair.Enabled = SampleRate.Value != PRIRORA.NetworkTypes.SampleRate.Rate96000
                        || channelPair.Index <= RensaviaChannels.RensaviaInputPairs.Count / 2;
            }

            foreach (var pair in RensaviaChannels.RensaviaOutputPairs)
            {
                // Outputs follow the input rule but use their own count, and integer division
                // rounds down, so at 96 kHz with 5 pairs only indices up to 2 stay enabled.
                if (pair is DigitalOutputChannelPairViewModel channelPair)
                    channelPair.Enabled = SampleRate.Value != PRIRORA.NetworkTypes.SampleRate.Rate96000
                        || channelPair.Index <= RensaviaChannels.RensaviaOutputPairs.Count / 2;
            }
        }

        /// <summary>
        /// Regular is one more than Index, so an Index of 0 gives 1.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        /// <summary>
        /// The setters of these component properties are private, and only the constructor assigns
        /// them.
        /// </summary>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership
        {
            get => _ownership;
            private set => _ownership = value;
        }

        [AssignableComponent("RensaviaChannels")]
        public IRensaviaChannelsVm RensaviaChannels
        {
            get => _rensaviaChannels;
            private set => _rensaviaChannels = value;
        }

        /// <summary>
        /// Consumers can watch this collection for PSU changes but cannot add or remove items
        /// through it.
        /// </summary>
        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus
        {
            get => _psus;
            private set => _psus = value;
        }

        [AssignableComponent("Temperatures")]
        public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors
        {
            get => _temperatureSensors;
            private set => _temperatureSensors = value;
        }
    }
}
