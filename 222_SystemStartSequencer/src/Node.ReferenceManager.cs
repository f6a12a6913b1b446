/*
 * Declares a callback that receives an integer percent, and a node contract. The contract exposes
 * an id, suspend and fault flags, restart and garbage-collection request flags, a bitness value of
 * the enum type, a percent and an endpoint string.
 */
using PRIRORA.Severity;

namespace SystemStartSequencer
{
    /// <summary>
    /// Callback type that TextFileService.CheckComponent attaches to the inherited nextValues
    /// event.
    /// </summary>
    public delegate void PathEventArgs(int percent);

    public interface NodeLayout
    {
        NodeScope IncreaseOutline { get; }
        string Id { get; }

        bool Suspended { get; set; }
        bool Faulted { get; set; }

        void DisposeToolbar();
        bool IncludeInProgress { get; set; }
        ComponentAttribute ProcessBitness { get; set; }
        bool Restarted { get; set; }
        bool RestartRequested { get; set; }        
        bool GarbageCollectionRequested { get; set; }
        bool GcDumpRequested { get; set; }
        int PercentClosed { get; set; }

        string LocalInformationEndpoint { get; set; }
        
        void IncreaseCondition(string colorEnabled);
    }
}
