/*
 * Exposes one get-only LedAssignerControlViewModel, DeviceProtectMode, to implementing view
 * models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device
{
    public interface IHasDeviceProtect
    {
        LedAssignerControlViewModel DeviceProtectMode { get; }
    }
}
