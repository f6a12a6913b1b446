/*
 * Abstract base view model for a device with fans, power supplies and temperature sensors.
 * Subclasses pass the three counts, and the constructor builds one view model per unit through a
 * numbering factory. It then attaches each collection as children and exposes them as read-only
 * collections tagged for component assignment.
 */
using System.Collections.ObjectModel;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.SB_16_12.ViewModels
{
    public abstract class SB_16_12_ViewModel : DanteDeviceViewModel, IHasFans, IHasPsus
    {
        protected SB_16_12_ViewModel(int fanCount, int psuCount, int temperatureSensorCount)
        {
            // Each factory call receives the index BuildCollection supplies and stores it as that
            // unit's Number.
            Fans = BuildCollection<FanViewModel>(fanCount, x => new FanViewModel { Number = x });
            Psus = BuildCollection<PsuViewModel>(psuCount, x => new PsuViewModel { Number = x });
            TemperatureSensors = BuildCollection<TemperatureSensorViewModel>(temperatureSensorCount, x => new TemperatureSensorViewModel {Number = x});

            AddChildren(Fans);
            AddChildren(Psus);
            AddChildren(TemperatureSensors);
        }

        [AssignableComponent("Fans")]
        public ReadOnlyObservableCollection<FanViewModel> Fans { get; private set;}

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus {get; private set; }
        
        [AssignableComponent("Temperatures")]
        public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get; private set; }
    }
}
