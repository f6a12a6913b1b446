/*
 * Exposes RfPowerLevel and BatteryStatus as two get-only RealAsIntAssignerControlViewModel
 * members.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasWirelessStatus
    {
        RealAsIntAssignerControlViewModel RfPowerLevel { get; }
        RealAsIntAssignerControlViewModel BatteryStatus { get; }
    }
}
