namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Holds the program's thread context provider. The program registers its provider once it
    /// is made; until then, and in programs that register none, no thread counts as monitored.
    /// </summary>
    public sealed class ThreadContextProviderManager
    {
        private sealed class NoMonitoredThreads : IProvidesThreadContext
        {
            public bool IsOnSnapshotRecallThread => false;

            public bool IsOnProjectLoadingThread => false;

            public bool IsOnRouteMakingThread => false;
        }

        private static readonly IProvidesThreadContext s_noMonitoredThreads = new NoMonitoredThreads();

        private volatile IProvidesThreadContext m_threadContextProvider;

        private ThreadContextProviderManager()
        {
        }

        public static ThreadContextProviderManager Instance { get; } = new ThreadContextProviderManager();

        /// <summary>
        /// The registered provider (the last one registered), or one that answers false to every
        /// question when none is registered.
        /// </summary>
        public IProvidesThreadContext ThreadContextProvider => m_threadContextProvider ?? s_noMonitoredThreads;

        public void RegisterThreadContextProvider(IProvidesThreadContext threadContextProvider)
        {
            m_threadContextProvider = threadContextProvider;
        }
    }
}
