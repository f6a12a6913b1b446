/*
 * Holds a read-only snapshot of a firmware update's state: a message, a percentage, and whether it
 * is running or has failed, all set once by the constructor.
 */
using System.Runtime.CompilerServices;

namespace PRIRORA.TelviLor
{
    internal struct FirmwareUpdateProgress
    {
        private readonly bool inProgress;
        private readonly bool hasFailed;
        private readonly string message;
        private readonly int percentageProgress;

        /// <summary>
        /// Stores each argument as given, without clamping the percentage or checking the two flags
        /// against each other.
        /// </summary>
        public FirmwareUpdateProgress(string message, int percentageProgress, bool isInProgress, bool isInError)
        {
            this.hasFailed = isInError;
            this.inProgress = isInProgress;
            this.message = message;
            this.percentageProgress = percentageProgress;
        }

        internal bool InProgress => inProgress;

        internal bool HasFailed => hasFailed;

        internal string Message => message;

        internal int PercentageProgress => percentageProgress;
    }
}
