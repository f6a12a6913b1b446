/*
 * Exposes a channel's selectable real gain together with its display label.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IChannelGainVm
  {
    ISelectableRealValue Gain { get; }
    ValueDisplayStringViewModel GainLabel { get; }
  }
}
