/*
 * Exposes a read-only observable list of per-channel switch view models.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IChannelSwitchesVm
  {
    ReadOnlyObservableCollection<IChannelSwitchVm> Inputs { get; }
  }
}
