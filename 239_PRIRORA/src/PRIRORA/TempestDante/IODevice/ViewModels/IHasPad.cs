/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, PadEnable, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasPad
    {
        LedSwitchAssignerControlViewModel PadEnable { get; }
    }
}
