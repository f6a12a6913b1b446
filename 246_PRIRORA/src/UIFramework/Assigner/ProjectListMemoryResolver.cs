/*
 * Immutable value that carries a progress snapshot: whether an update is running, a percentage and
 * a message.
 */
namespace UIFramework.Assigner
{
    internal struct ProjectListMemoryResolver
    {
        #region Progress Details
        public bool UpdateInProgress { get; private set; }
        public int ProgressPercentage { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Chaining to this() zero-initialises the struct before the auto-properties are assigned,
        /// as older C# versions require. No range check is made, so any int is accepted as the
        /// percentage.
        /// </summary>
        public ProjectListMemoryResolver(bool updateInProgress, int progressPercentage, string message)
            : this() {
            this.UpdateInProgress = updateInProgress;
            this.ProgressPercentage = progressPercentage;
            this.Message = message;
        }
        #endregion
    }
}
