/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, Attention, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasAttention
    {
        LedSwitchAssignerControlViewModel Attention { get; }
    }
}
