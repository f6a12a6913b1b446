/*
 * Shared base for both SB 32.24 variants. It builds fan, PSU and temperature sensor collections
 * from the counts that the derived class passes in, and adds them as children. Because it runs
 * first, these children come before those that derived constructors add.
 */
using System.Collections.ObjectModel;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_32_24.ViewModels
{
    public abstract class SB_32_24_ViewModel : DanteDeviceViewModel, IHasFans, IHasPsus
    {
        protected SB_32_24_ViewModel(int fanCount, int psuCount, int temperatureSensorCount)
        {
            Fans = BuildCollection(fanCount, number => new FanViewModel { Number = number });
            Psus = BuildCollection(psuCount, number => new PsuViewModel { Number = number });
            TemperatureSensors
                = BuildCollection(temperatureSensorCount, number => new TemperatureSensorViewModel { Number = number });

            // The children are added only after all three collections exist. A count of zero
            // yields an empty collection and adds no children for that kind.
            AddChildren(Fans);
            AddChildren(Psus);
            AddChildren(TemperatureSensors);
        }

        [AssignableComponent("Fans")]
        public ReadOnlyObservableCollection<FanViewModel> Fans { get; private set; }

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus { get; private set; }

        [AssignableComponent("Temperatures")]
        public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get; private set; }
    }
}
