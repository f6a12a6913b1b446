namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Thread safe mechanism to get, set and reset the value of <see cref="IsDeferred"/>.
    /// </summary>
    internal static class RefreshDeferral
    {
        /// <summary>
        /// Holds the current value of <see cref="IsDeferred"/>.
        /// </summary>
        private static bool isDeferred = false;

        /// <summary>
        /// Used to thread synchronize access.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Gets and sets a thread safe value indicating whether refreshes are to be deferred until it is no longer true.
        /// </summary>
        public static bool IsDeferred
        {
            // Each read and write of the flag happens under the same lock, so the flag is not torn
            // and is visible across threads. A read followed by a write is not atomic as a pair.
            get
            {
                lock (syncRoot)
                    return isDeferred;
            }
            set
            {
                lock (syncRoot)
                    isDeferred = value;
            }
        }
    }
}
