/*
 * Request outcome: still pending, executed fine, or executed with an error.
 */
namespace PRIRORA.ProjectLib
{
    public enum RequestStatus
    {
        Pending,
        ExecutedOk,
        ExecutedWithError,
    }
}
