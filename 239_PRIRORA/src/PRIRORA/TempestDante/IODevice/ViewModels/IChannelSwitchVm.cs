/*
 * Exposes a channel's Enabled state as an LED switch assigner control.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IChannelSwitchVm
  {
    LedSwitchAssignerControlViewModel Enabled { get; }
  }
}
