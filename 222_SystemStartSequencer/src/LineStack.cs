/*
 * Declares the members of a managed item: an identifier, a loader, status flags, request flags for
 * restart, garbage collection and dumps, a closing percentage, an endpoint and two operations.
 */
namespace SystemStartSequencer
{
    public interface LineStack
    {
        PageLoader LoadClient { get; }
        string Id { get; }
        bool Suspended { get; set; }
        bool Faulted { get; set; }
        void BuildServer();
        bool IncludeInProgress { get; set; }
        ConnectionScope ProcessBitness { get; set; }
        bool Restarted { get; set; }
        bool RestartRequested { get; set; }
        bool GarbageCollectionRequested { get; set; }
        bool GcDumpRequested { get; set; }
        int PercentClosed { get; set; }
        string LocalInformationEndpoint { get; set; }
        void ShowIcon(string sessionPosition);
    }
}
