/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, Reset, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IResettable
    {
        LedSwitchAssignerControlViewModel Reset { get; }
    }
}
