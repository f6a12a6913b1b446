/*
 * Describes a channel by a settable number, default and current name displays, and a reset-name
 * switch control.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IChannelVm
  {
    int ChannelNumber { get; set; }
    LabelDisplayViewModel DefaultName { get; }
    ValueDisplayStringViewModel Name { get; }
    LedSwitchAssignerControlViewModel ResetName { get; }
  }
}
