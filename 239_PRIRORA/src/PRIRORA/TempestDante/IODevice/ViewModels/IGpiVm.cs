/*
 * Describes one Gpi by its settable number and its GpInput LED switch control, with property
 * change notification.
 */
using System.ComponentModel;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IGpiVm : INotifyPropertyChanged
  {
    int GpiNumber { get; set; }
    LedSwitchAssignerControlViewModel GpInput { get; }
  }
}
