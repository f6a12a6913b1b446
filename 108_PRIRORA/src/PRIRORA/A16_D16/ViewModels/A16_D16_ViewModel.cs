/*
 * Models an A16.D16 stage box as a tree of child view models: two power supplies, one temperature
 * sensor, operating level, ownership, analogue and digital channels, and GPIO. The public
 * constructor fixes the channel and GPIO counts and passes them to a private constructor. That
 * constructor builds each child, stores it in its property and registers it through AddChildren.
 * The properties expose the children under AssignableComponent names in the NetIoA16D16. scope,
 * and Regular derives a one-based number from Index.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PRIRORA.MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.A16_D16.ViewModels
{
    [DeviceClassification("A16.D16", false)]
    [ScopeNamePrefix("NetIoA16D16.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class A16_D16_ViewModel : MixedFormatStageBoxViewModel, IOwnable, INotifyPropertyChanged, IHasPsus,
        IHasOperatingLevel, IHasChannels, IHasRensaviaChannels, IHasGpio
    {
        #region Fields

        private IOperatingLevel operatingLevel;
        private IOwnership ownership;
        private IChannelsVm channels;
        private IRensaviaChannelsVm rensaviaChannels;
        private IGpioVm gpio;
        private ReadOnlyObservableCollection<PsuViewModel> psus;
        private ReadOnlyObservableCollection<TemperatureSensorViewModel> temperatureSensors;

        #endregion

        #region  Constructors 

        /// <summary>
        /// The counts are sixteen analogue inputs, sixteen analogue outputs, sixteen digital
        /// inputs, sixteen digital outputs, four GPIs and four GPOs. They are listed in the order
        /// of the private constructor's parameters.
        /// </summary>
        public A16_D16_ViewModel()
            : this((ushort)16, (ushort)16, Constants.AnalogueAudioChannelInputsWithMic,
                (ushort)16, (ushort)16, (ushort)4, (ushort)4)
        {
        }

        /// <summary>
        /// In the array below, each assignment stores the child in its property, and the as-cast
        /// turns the interface-typed result back into the concrete ViewModel subclass. The cast on
        /// null gives the GPIO argument the type Func&lt;int, bool, string&gt; for overload
        /// resolution.
        /// </summary>
        private A16_D16_ViewModel(
            ushort analogueInputCount,
            ushort analogueOutputCount, ushort[] analogueInputTypes,
            ushort digitalInputCount, ushort digitalOutputCount,
            ushort gpiCount, ushort gpoCount)
        {
            // BuildCollection supplies each number n, and the factory stores it in Number.
            Psus = BuildCollection(2, n => new PsuViewModel {Number = n});
            TemperatureSensors = BuildCollection(1, n => new TemperatureSensorViewModel {Number = n});

            AddChildren(Psus);
            AddChildren(TemperatureSensors);

            // ReSharper disable once VirtualMemberCallInConstructor
            AddChildren(new ViewModel[]
            {
                (OperatingLevel = new OperatingLevelViewModel()) as OperatingLevelViewModel,
                (Ownership = new DeviceOwnershipWithChannelsAndGposViewModel()) as DeviceOwnershipWithChannelsAndGposViewModel,
                (Channels = new AnalogueChannelsViewModel(analogueInputCount, analogueOutputCount, analogueInputTypes, false)) as AnalogueChannelsViewModel,
                (RensaviaChannels = new DigitalChannelsViewModel(digitalInputCount, digitalOutputCount)) as DigitalChannelsViewModel,
                (Gpio = new GpioViewModel(gpiCount, gpoCount, true, (Func<int, bool, string>)null)) as GpioViewModel
            });
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// An Index of 0 gives a Regular of 1.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular
        {
            get { return Index + 1; }
        }

        /// <summary>
        /// Only the constructor assigns these private setters, so each component stays the same
        /// instance for the life of the view model.
        /// </summary>
        [AssignableComponent("OperatingLevel")]
        public IOperatingLevel OperatingLevel
        {
            get { return operatingLevel; }
            private set { operatingLevel = value; }
        }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership
        {
            get { return ownership; }
            private set { ownership = value; }
        }

        [AssignableComponent("Channels")]
        public IChannelsVm Channels
        {
            get { return channels; }
            private set { channels = value; }
        }

        [AssignableComponent("RensaviaChannels")]
        public IRensaviaChannelsVm RensaviaChannels
        {
            get { return rensaviaChannels; }
            private set { rensaviaChannels = value; }
        }

        /// <summary>
        /// The names GPIO, PSUs and Temperatures differ from their property names, so renaming a
        /// property leaves these attribute strings unchanged.
        /// </summary>
        [AssignableComponent("GPIO")]
        public IGpioVm Gpio
        {
            get { return gpio; }
            private set { gpio = value; }
        }

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus
        {
            get { return psus; }
            private set { psus = value; }
        }

        [AssignableComponent("Temperatures")]
        public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors
        {
            get { return temperatureSensors; }
            private set { temperatureSensors = value; }
        }

        #endregion
    }
}
