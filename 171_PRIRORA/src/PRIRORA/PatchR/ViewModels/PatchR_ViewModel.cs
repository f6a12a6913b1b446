/*
 * Defines a smaller PatchR device view model with the same PSU, temperature-sensor,
 * operating-level, ownership and GPIO components as PatchR_FullViewModel, but no analogue or
 * Rensavia channel components. The public constructor fixes 4 GPI and 4 GPO. The private
 * constructor creates two PSU entries and one temperature sensor, then three component view
 * models, and registers each group with AddChildren. Components are set only there, through
 * private setters, and are exposed under AssignableComponent names.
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
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("PatchR.")]
    public class PatchR_ViewModel
        : MixedFormatStageBoxViewModel, IHasPsus, IHasOperatingLevel, IHasGpio
    {
        private IOperatingLevel _operatingLevel;
        private IOwnership _ownership;
        private IGpioVm _gpio;
        private ReadOnlyObservableCollection<PsuViewModel> _psus;
        private ReadOnlyObservableCollection<TemperatureSensorViewModel> _temperatureSensors;

        public PatchR_ViewModel() : this(4, 4) { }

        private PatchR_ViewModel(ushort gpiCount, 
                                 ushort gpoCount) {
            Psus = BuildCollection<PsuViewModel>(2, number => new PsuViewModel { Number = number });
            TemperatureSensors = BuildCollection<TemperatureSensorViewModel>(1, number => new TemperatureSensorViewModel { Number = number });

            AddChildren(Psus);
            AddChildren(TemperatureSensors);
            
            // There is one slot for each of the three components below; making the array longer
            // without filling the new slot would pass a null element to AddChildren.
            var viewModels = new ViewModel[3];
            viewModels[0] = (OperatingLevel = new OperatingLevelViewModel()) as OperatingLevelViewModel;
            viewModels[1] = (Ownership = new DeviceOwnershipWithChannelsAndGposViewModel()) as DeviceOwnershipWithChannelsAndGposViewModel;
            // isOutput is ignored, so an input and an output with the same number share a label
            // such as "Patch 2".
            viewModels[2] = (Gpio = new GpioViewModel(gpiCount, gpoCount, false, (number, isOutput) => $"Patch {number}")) as GpioViewModel;
            AddChildren(viewModels);
        }

        /// <summary>
        /// This is the one-based form of the inherited Index; for example, Index 2 gives 3.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        [AssignableComponent("OperatingLevel")] public IOperatingLevel OperatingLevel { get => _operatingLevel; private set => _operatingLevel = value; }
        [AssignableComponent("Ownership")] public IOwnership Ownership { get => _ownership; private set => _ownership = value; }
        [AssignableComponent("GPIO")] public IGpioVm Gpio { get => _gpio; private set => _gpio = value; }

        [AssignableComponent("PSUs")] public ReadOnlyObservableCollection<PsuViewModel> Psus { get => _psus; private set => _psus = value; }
        [AssignableComponent("Temperatures")] public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get => _temperatureSensors; private set => _temperatureSensors = value; }
    }
}
