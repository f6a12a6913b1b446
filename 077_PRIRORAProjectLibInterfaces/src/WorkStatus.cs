/*
 * Outcome states of command work, with Unknown as the implicit zero default.
 */
namespace PRIRORA.ProjectLib.Interfaces
{
    public enum WorkStatus
    {
        Unknown,
        Started,
        FinishedOk,
        Error,
        Cancelled
    }
}
