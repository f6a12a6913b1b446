/*
 * Immutable value holding an update's in-progress flag, percentage and message; the default value
 * is false, 0 and null.
 */
namespace UIFramework.Assigner
{
	internal struct UpdateProgressInfo
    {
        /// <summary>
        /// Chaining to this() zeroes the backing fields, which older C# requires before a struct
        /// constructor may assign auto-properties; values are stored unchecked.
        /// </summary>
        public UpdateProgressInfo(
            bool updateInProgress,
            int progressPercentage,
            string message) : this()
        {
            this.UpdateInProgress = updateInProgress;
            this.ProgressPercentage = progressPercentage;
            this.Message = message;
        }

        public bool UpdateInProgress { get; private set; }
        public int ProgressPercentage { get; private set; }
        public string Message { get; private set; }
	}
}
