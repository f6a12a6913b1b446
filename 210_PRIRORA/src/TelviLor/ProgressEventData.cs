/*
 * Carries one progress report as an immutable value: a message, a percentage, and in-progress and
 * failed flags, all fixed by the constructor.
 */
namespace PRIRORA.TelviLor
{
    // structure of data associated with a progress event
    internal struct ProgressEventData
    {
        private readonly bool m_inProgress;
        private readonly bool m_hasFailed;
        private readonly string m_message;
        private readonly int m_percentageProgress;

        /// <summary>
        /// Values are stored as given with no range check, and a default instance has a null
        /// message, zero progress and both flags false.
        /// </summary>
        public ProgressEventData(string message, int percentageProgress, bool inProgress, bool hasFailed)
        {
            m_inProgress = inProgress;
            m_hasFailed = hasFailed;
            m_message = message;
            m_percentageProgress = percentageProgress;
        }

        internal bool InProgress => m_inProgress;

        internal bool HasFailed => m_hasFailed;

        internal string Message => m_message;

        internal int PercentageProgress => m_percentageProgress;
    }
}
