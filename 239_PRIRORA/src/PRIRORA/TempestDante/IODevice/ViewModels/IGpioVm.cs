/*
 * Exposes the complete Gpi and Gpo range, a Fitted LED switch control and an ownership flag, with
 * property change notification.
 */
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Point = System.Windows.Point;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IGpioVm : INotifyPropertyChanged
  {
    IGpioRangeVm GpioAll { get; }

    LedSwitchAssignerControlViewModel Fitted { get; }
    bool HasOwnership { get; }
  }
}
