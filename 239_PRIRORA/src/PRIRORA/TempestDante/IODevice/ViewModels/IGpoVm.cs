/*
 * Describes one Gpo by its settable number and its GpOutput LED switch control, with property
 * change notification.
 */
using System.ComponentModel;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IGpoVm : INotifyPropertyChanged
  {
    int GpoNumber { get; set; }
    LedSwitchAssignerControlViewModel GpOutput { get; }
  }
}
