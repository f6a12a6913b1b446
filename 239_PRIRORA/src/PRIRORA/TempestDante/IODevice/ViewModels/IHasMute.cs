/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, Mute, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasMute
    {
        LedSwitchAssignerControlViewModel Mute { get; }
    }
}
