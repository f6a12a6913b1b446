/*
 * Exposes uncompensated and compensated clip flags as two get-only LED switches;
 * IHasGainCompensation reaches them through its SignalClipFlags property.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Interfaces
{
    public interface IHasCompensationSignalClipFlags
    {
        LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get; }
        LedSwitchAssignerControlViewModel CompensatedSignalClipFlag { get; }
    }
}
