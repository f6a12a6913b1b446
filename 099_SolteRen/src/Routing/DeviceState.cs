/*
 * Device states from -5 to 5; Deleting is 0, so a default-initialised field holds Deleting.
 */
namespace SolteRen.Routing
{
    public enum DeviceState
    {
        Closed = -5,
        RequestingClose = -4,
        AwaitingRetry = -3,
        RequestingQuery = -2,
        RequestingOpen = -1,
        Deleting = 0,
        Error = 1,
        Resolving = 2,
        Resolved = 3,
        Querying = 4,
        Active = 5
    }
}
