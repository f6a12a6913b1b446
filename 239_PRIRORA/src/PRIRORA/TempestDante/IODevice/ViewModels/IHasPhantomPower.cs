/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, PhantomPower, to implementing view
 * models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasPhantomPower
    {
        LedSwitchAssignerControlViewModel PhantomPower { get; }
    }
}
