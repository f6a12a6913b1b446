/*
 * Exposes fan view models as a ReadOnlyObservableCollection, so consumers can observe changes but
 * cannot add or remove items through it.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasFans
    {
        ReadOnlyObservableCollection<FanViewModel> Fans { get; }
    }
}
