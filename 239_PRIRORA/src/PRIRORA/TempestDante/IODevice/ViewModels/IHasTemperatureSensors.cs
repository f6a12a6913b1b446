/*
 * Exposes temperature sensor view models as a ReadOnlyObservableCollection, observable but not
 * modifiable through it.
 */
using System.Collections.ObjectModel;
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasTemperatureSensors
    {
        ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get; }
    }
}
