/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, AutoPadEnable, to implementing view
 * models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasAutoPad
    {
        LedSwitchAssignerControlViewModel AutoPadEnable { get; }
    }
}
