/*
 * Immutable value that carries update progress: whether an update is running, a percentage and a
 * message. The percentage is stored without any range check. The constructor chains to this() so
 * that all auto-property backing fields are assigned before the private setters run.
 */
namespace UIFramework.Assigner
{
    internal struct AssemblySetBuilderType
    {
        public AssemblySetBuilderType(bool updateInProgress, int progressPercentage, string message)
            : this()
        {
            UpdateInProgress = updateInProgress;
            ProgressPercentage = progressPercentage;
            Message = message;
        }

        public bool UpdateInProgress
        {
            get; private set;
        }

        public int ProgressPercentage
        {
            get; private set;
        }

        public string Message
        {
            get; private set;
        }
    }
}
