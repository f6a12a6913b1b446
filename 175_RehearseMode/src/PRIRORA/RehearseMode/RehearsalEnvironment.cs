using System;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// What the rehearse-mode classes share: the trace source they write to, the rehearse mode client that the
    /// program's start hands over (<see cref="Init"/>, once per process, which starts the recorders' slot allocator)
    /// and the network's domains. No file of the
    /// first commit holds this class; it is written from its callers, with the members they use.
    /// </summary>
    public static class RehearsalEnvironment
    {
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("RehearseMode", true);

        private static RehearseModeClient client;

        /// <summary>
        /// Gives each recorder the rehearsal slots of its channel block, from Init on.
        /// </summary>
        private static RecorderSlotAllocator slotAllocator;

        /// <summary>
        /// The rehearse mode client the start handed over; null until <see cref="Init"/>.
        /// </summary>
        public static RehearseModeClient Client
        {
            get { return client; }
        }

        /// <summary>
        /// The domains of the network the rehearsal paths and the recorders' I/O are registered in.
        /// </summary>
        public static DomainsManager DomainsManager
        {
            get { return NetManager.Instance.Domains; }
        }

        /// <summary>
        /// Raised when a rehearsal slot takes another path's send and return.
        /// </summary>
        public static event EventHandler PathsConfigurationChanged;

        internal static void OnPathsConfigurationChanged()
        {
            var handler = PathsConfigurationChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        /// <summary>
        /// Sets rehearse mode up for the program's client. A second call throws.
        /// </summary>
        public static void Init(RehearseModeClient rehearseModeClient)
        {
            if (rehearseModeClient == null)
                throw new ArgumentNullException("rehearseModeClient");
            if (client != null)
                throw new InvalidOperationException("Rehearsal environment has already been initialised");
            client = rehearseModeClient;
            slotAllocator = new RecorderSlotAllocator(rehearseModeClient);
        }
    }
}
