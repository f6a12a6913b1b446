/*
 * Exposes read-only input and output channel lists with a selected channel for each;
 * SetSelectedChannel takes input and output flags plus an optional reset flag that defaults to
 * false.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IChannelsVm
  {
    ReadOnlyObservableCollection<IChannelVm> Inputs { get; }
    ReadOnlyObservableCollection<IChannelVm> Outputs { get; }
    IChannelVm SelectedInputChannel { get; set; }
    IChannelVm SelectedOutputChannel { get; set; }
    void SetSelectedChannel(bool isInput, bool isOutput, bool reset = false);
  }
}
