/*
 * Exposes PSU view models as a ReadOnlyObservableCollection, observable by consumers but not
 * modifiable through it.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasPsus
    {
        ReadOnlyObservableCollection<PsuViewModel> Psus { get; }
    }
}
