/*
 * Holds one progress snapshot: whether an update is running, a percentage and a message. All three
 * are set only in the constructor, with no range check.
 */
namespace UIFramework.Assigner
{
    internal struct AssistantTokenConditionSet
    {
        public AssistantTokenConditionSet(
            bool updateInProgress,
            int progressPercentage,
            string message)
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
