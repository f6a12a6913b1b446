/*
 * Declares state handling: typed reads of the last received state, set requests, acceptance checks
 * for received state, and thread ids.
 */
namespace PRIRORA.TempestDante.IODevice
{
    public interface IConMonValueManager
    {
        int? LastRequestThreadId { get; }

        int? ReceivedStateDependencyThreadId { get; }

        bool GetLastReceivedState<T>(out T result);

        bool RequestSetState(object state, bool checkLastStateTime, bool pushOutState);

        bool ShouldApplyReceivedState(object state);
    }
}
