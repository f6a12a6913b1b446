namespace PRIRORA.SolraLor
{
    public static class ThreadContextProviderExtensions
    {
        /// <summary>
        /// True when the calling thread is recalling a snapshot, loading a project or making
        /// routes.
        /// </summary>
        public static bool IsOnAnyMonitoredThread(this IProvidesThreadContext threadContextProvider)
        {
            return threadContextProvider.IsOnSnapshotRecallThread
                || threadContextProvider.IsOnProjectLoadingThread
                || threadContextProvider.IsOnRouteMakingThread;
        }
    }
}
