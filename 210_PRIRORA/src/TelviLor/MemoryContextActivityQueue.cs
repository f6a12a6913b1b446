namespace PRIRORA.TelviLor
{
    /// <summary>
    /// Represents the current state of a long running operation.
    /// </summary>
    internal struct MemoryContextActivityQueue
    {
        /// <summary>
        /// Initialises new instance of the MemoryContextActivityQueue struct
        /// </summary>
        /// <param name="message">The user-visible message describing what the state is.</param>
        /// <param name="percentageProgress">Percentage indicating progress.  This should be ignored if HasFailed is true.</param>
        /// <param name="isNeeded">Indicates whether the operation is still running or not.</param>
        /// <param name="hasFailed">Indicates whether the operation has failed.</param>
        public MemoryContextActivityQueue(string message, int percentageProgress, bool isNeeded, bool hasFailed)
        {
            // The isNeeded argument sets InProgress, so a true value means the operation is still
            // running.
            InProgress = isNeeded;
            HasFailed = hasFailed;
            Message = message;
            PercentageProgress = percentageProgress;
        }

        /// <summary>
        /// Indicates whether the operation is still running or not.
        /// </summary>
        internal bool InProgress { get; }

        /// <summary>
        /// Indicates whether the operation has failed.
        /// </summary>
        internal bool HasFailed { get; }

        /// <summary>
        /// The user-visible message describing what the state is.
        /// </summary>
        internal string Message { get; }

        /// <summary>
        /// Percentage indicating progress.  This should be ignored if HasFailed is true.
        /// </summary>
        internal int PercentageProgress { get; }
    }
}
