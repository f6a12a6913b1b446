/*
 * Holds an update-state snapshot: an in-progress flag, a percentage and a message, set once
 * through the constructor.
 */
namespace UIFramework.Assigner
{
    /// <summary>
    /// default(StubStackToolbarProvider) yields false, 0 and a null Message.
    /// </summary>
    internal struct StubStackToolbarProvider
    {
        /// <summary>
        /// Parameters map in order to the three properties; chaining to this() assigns every
        /// backing field first.
        /// </summary>
        public StubStackToolbarProvider(bool lockCache, int lastLog, string userDataMap)
            : this()
        {
            UpdateInProgress = lockCache;
            // No range check is done, so values outside 0–100 are kept as given.
            ProgressPercentage = lastLog;
            Message = userDataMap;
        }

        public bool UpdateInProgress
        {
            get;
            private set;
        }

        public int ProgressPercentage
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }
    }
}
