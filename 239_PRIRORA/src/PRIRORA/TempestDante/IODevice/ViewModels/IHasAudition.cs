/*
 * Exposes one get-only LedSwitchAssignerControlViewModel, Audition, to implementing view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasAudition
    {
        LedSwitchAssignerControlViewModel Audition { get; }
    }
}
