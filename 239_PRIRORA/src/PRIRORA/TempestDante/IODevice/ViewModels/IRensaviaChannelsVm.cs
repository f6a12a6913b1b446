/*
 * Exposes Rensavia input and output channels both singly and as pairs, with a settable selected
 * channel for each direction; SelectFirstAvailableChannel takes separate input and output flags.
 */
using System.Collections.ObjectModel;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IRensaviaChannelsVm
  {
    void SelectFirstAvailableChannel(bool isInput, bool isOutput);

    ReadOnlyObservableCollection<IChannelVm> RensaviaInputs { get; }
    ReadOnlyObservableCollection<IChannelVm> RensaviaOutputs { get; }

    ReadOnlyObservableCollection<IChannelPairVm> RensaviaInputPairs { get; }
    ReadOnlyObservableCollection<IChannelPairVm> RensaviaOutputPairs { get; }
    IChannelVm SelectedInputChannel { get; set; }
    IChannelVm SelectedOutputChannel { get; set; }
  }
}
