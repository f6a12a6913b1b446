/*
 * Exposes the read-only observable list of Dante module view models.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IDanteModulesVm
  {
    ReadOnlyObservableCollection<IDanteModuleVm> Modules { get; }
  }
}
