/*
 * Pairs a "PatchR" handler that builds PatchR_FullViewModel with that view model, which puts
 * together the child components of one device. The public constructor fixes the layout: 16
 * analogue inputs and 16 outputs, 16 Rensavia inputs and 16 outputs, and 4 GPI and 4 GPO. The
 * private constructor creates two PSU entries and one temperature sensor, then five component view
 * models, and registers each of the three groups with AddChildren. Components are set only during
 * construction, through private setters, and are exposed under AssignableComponent names. Regular
 * turns the inherited Index into a one-based number.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.MixedFormatStageBox.ViewModels;
using System.Collections.ObjectModel;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.PatchR.ViewModels
{
    [DeviceClassification("PatchR", false)]
    public sealed class PatchR_FullClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel() => 
            new PatchR_FullViewModel();
    }

    [DeviceClassification("PatchR", false)]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("PatchR.")]
    public class PatchR_FullViewModel 
        : MixedFormatStageBoxViewModel, IHasPsus, IHasOperatingLevel, IHasChannels, IHasRensaviaChannels, IHasGpio
    {
        private IOperatingLevel _operatingLevel;
        private IOwnership _ownership;
        private IChannelsVm _channels;
        private IRensaviaChannelsVm _rensaviaChannels;
        private IGpioVm _gpio;
        private ReadOnlyObservableCollection<PsuViewModel> _psus;
        private ReadOnlyObservableCollection<TemperatureSensorViewModel> _temperatureSensors;

        /// <summary>
        /// The arguments map by position onto the private constructor's parameters, so the two
        /// analogue counts, the two Rensavia counts and the two GPIO counts must stay in
        /// input-then-output order.
        /// </summary>
        public PatchR_FullViewModel() : this(16, 16, Constants.AnalogueAudioChannelInputsWithMic, 16, 16, 4, 4) { }

        private PatchR_FullViewModel(ushort analogueInputCount,
                                     ushort analogueOutputCount,
                                     ushort[] analogueChannelInstances,
                                     ushort rensaviaInputCount,
                                     ushort rensaviaOutputCount,
                                     ushort gpiCount,
                                     ushort gpoCount) {
            // BuildCollection takes a count and a factory that receives each entry's number, so
            // this yields two PSU entries and the next line yields one sensor.
            Psus = BuildCollection<PsuViewModel>(2, number => new PsuViewModel { Number = number });
            TemperatureSensors = BuildCollection<TemperatureSensorViewModel>(1, number => new TemperatureSensorViewModel { Number = number });
                
            AddChildren(Psus);
            AddChildren(TemperatureSensors);

            // The length must equal the five slots filled below; a slot left unfilled stays null
            // and is passed to AddChildren as a null element.
            var viewModels = new ViewModel[5];
            // Each line sets the interface-typed property and stores the same object in the array,
            // cast back to its concrete type; the cast cannot yield null because the object was
            // just created as that type.
            viewModels[0] = (OperatingLevel = new OperatingLevelViewModel()) as OperatingLevelViewModel;
            viewModels[1] = (Ownership = new DeviceOwnershipWithChannelsAndGposViewModel()) as DeviceOwnershipWithChannelsAndGposViewModel;
            viewModels[2] = (Channels = new AnalogueChannelsViewModel(analogueInputCount, analogueOutputCount, analogueChannelInstances, false)) as AnalogueChannelsViewModel;
            viewModels[3] = (RensaviaChannels = new DigitalChannelsViewModel(rensaviaInputCount, rensaviaOutputCount)) as DigitalChannelsViewModel;
            // The label ignores isOutput, so a GPI and a GPO with the same number both read, for
            // example, "Patch 3".
            viewModels[4] = (Gpio = new GpioViewModel(gpiCount, gpoCount, false, (number, isOutput) => $"Patch {number}")) as GpioViewModel;
            AddChildren(viewModels);
        }

        /// <summary>
        /// Index 0 gives Regular 1, which serves as the scope's regular specifier.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        [AssignableComponent("OperatingLevel")] public IOperatingLevel OperatingLevel { get => _operatingLevel; private set => _operatingLevel = value; }
        [AssignableComponent("Ownership")] public IOwnership Ownership { get => _ownership; private set => _ownership = value; }
        [AssignableComponent("Channels")] public IChannelsVm Channels { get => _channels; private set => _channels = value; }
        [AssignableComponent("RensaviaChannels")] public IRensaviaChannelsVm RensaviaChannels { get => _rensaviaChannels; private set => _rensaviaChannels = value; }
        [AssignableComponent("GPIO")] public IGpioVm Gpio { get => _gpio; private set => _gpio = value; }
        [AssignableComponent("PSUs")] public ReadOnlyObservableCollection<PsuViewModel> Psus { get => _psus; private set => _psus = value; }
        [AssignableComponent("Temperatures")] public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get => _temperatureSensors; private set => _temperatureSensors = value; }
    }
}
