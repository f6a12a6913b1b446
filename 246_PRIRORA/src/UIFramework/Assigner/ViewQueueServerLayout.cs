/*
 * Snapshot of update progress holding whether an update is running, a percentage and a message,
 * each set only through the constructor.
 */
namespace UIFramework.Assigner
{
    struct ViewQueueServerLayout
    {
        public ViewQueueServerLayout(bool updateInProgress, int progressPercentage, string message)
            : this()
        {
            UpdateInProgress = updateInProgress;
            ProgressPercentage = progressPercentage;
            Message = message;
        }

        public bool UpdateInProgress { get; private set; }

        public int ProgressPercentage { get; private set; }

        public string Message { get; private set; }
    }
}
