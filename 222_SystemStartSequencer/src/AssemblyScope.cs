/*
 * Declares the contract for one tracked item. Its identity and OpenWindow value are read-only.
 * Suspension, fault, restart, garbage-collection and dump flags, a progress percentage, an
 * endpoint string and a bitness value can all be set. RegisterProcess and FreeIcon are the only
 * operations it declares.
 */
namespace SystemStartSequencer
{
    public interface AssemblyScope
    {
        ActivityType OpenWindow
        {
            get;
        }
        string Id
        {
            get;
        }
        bool Suspended
        {
            get;
            set;
        }
        bool Faulted
        {
            get;
            set;
        }
        void RegisterProcess();
        bool IncludeInProgress
        {
            get;
            set;
        }
        AddinEditor ProcessBitness
        {
            get;
            set;
        }
        bool Restarted
        {
            get;
            set;
        }
        bool RestartRequested
        {
            get;
            set;
        }
        bool GarbageCollectionRequested
        {
            get;
            set;
        }
        bool GcDumpRequested
        {
            get;
            set;
        }
        /// <summary>
        /// Both accessors are open, and the interface itself puts no range on the value.
        /// </summary>
        int PercentClosed
        {
            get;
            set;
        }
        string LocalInformationEndpoint
        {
            get;
            set;
        }
        void FreeIcon(string currentCategory);
    }
}
