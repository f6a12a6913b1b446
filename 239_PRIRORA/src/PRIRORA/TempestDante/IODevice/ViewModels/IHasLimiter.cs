/*
 * Pairs a LimiterIn LED switch with a LimiterActive LED, both get-only assigner view models.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasLimiter
    {
        LedSwitchAssignerControlViewModel LimiterIn { get; }
        LedAssignerControlViewModel LimiterActive { get; }
    }
}
