/*
 * Immutable progress report holding whether an update is running, a percentage and a message, all
 * set once by the constructor.
 */
namespace UIFramework.Assigner
{
    internal struct NodeFactoryDatabaseEditor
    {
        public bool UpdateInProgress { get; private set; }

        public int ProgressPercentage { get; private set; }

        public string Message { get; private set; }

        public NodeFactoryDatabaseEditor(bool updateInProgress, int progressPercentage, string message)
        {
            UpdateInProgress = updateInProgress;
            ProgressPercentage = progressPercentage;
            Message = message;
        }
    }
}
