/*
 * Exposes read-only observable lists of Gpi and Gpo view models together.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IGpioRangeVm
  {
    ReadOnlyObservableCollection<IGpiVm> Gpis { get; }
    ReadOnlyObservableCollection<IGpoVm> Gpos { get; }
  }
}
