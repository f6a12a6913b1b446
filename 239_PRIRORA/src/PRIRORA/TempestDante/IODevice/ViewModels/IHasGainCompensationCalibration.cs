/*
 * Exposes four get-only members: LED switches CompensationGainReCal, NudgeDecrement and
 * NudgeIncrement, and a TrimLedStatus LedAssignerControlViewModel.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasGainCompensationCalibration
    {
        LedSwitchAssignerControlViewModel CompensationGainReCal { get; }
        LedAssignerControlViewModel TrimLedStatus { get; }
        LedSwitchAssignerControlViewModel NudgeDecrement { get; }
        LedSwitchAssignerControlViewModel NudgeIncrement { get; }
    }
}
