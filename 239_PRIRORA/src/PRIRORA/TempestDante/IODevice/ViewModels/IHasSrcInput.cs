/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, SrcInput, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasSrcInput
    {
        LedSwitchAssignerControlViewModel SrcInput { get; }
    }
}
