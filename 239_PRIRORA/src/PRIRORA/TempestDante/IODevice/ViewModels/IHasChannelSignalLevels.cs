/*
 * Exposes one get-only LedAssignerControlViewModel, AnySignalClipped, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasChannelSignalLevels
    {
        LedAssignerControlViewModel AnySignalClipped { get; }
    }
}
