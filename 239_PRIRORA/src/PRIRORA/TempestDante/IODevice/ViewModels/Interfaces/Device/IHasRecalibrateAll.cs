/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, RecalibrateAll, to implementing view
 * models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device
{
    public interface IHasRecalibrateAll
    {
        LedSwitchAssignerControlViewModel RecalibrateAll { get; }
    }
}
