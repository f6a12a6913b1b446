/*
 * Phases of command work: main work, or recovery after an error or a cancel.
 */
namespace PRIRORA.ProjectLib.Interfaces
{
    public enum WorkPhase
    {
        None = 0,
        MainWorkPhase,
        ErrorRecoveryPhase,
        CancelRecoveryPhase,

    }  // end enum WorkPhase
}
