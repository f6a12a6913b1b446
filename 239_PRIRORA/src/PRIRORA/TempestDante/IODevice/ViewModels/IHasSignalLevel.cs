/*
 * Pairs a MeterViewModel, SignalLevel, with an LED switch, SignalLevelClipFlag, both get-only.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasSignalLevel
    {
        MeterViewModel SignalLevel { get; }
        LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; }
    }
}
