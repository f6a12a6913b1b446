/*
 * Enums for a file operation and its progress; Save and Pending, both 0, are the defaults.
 */
namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
    public enum FileOperation
    {
        Save,
        BackgroundAutoSave,
        Load,
        RestoreFromMostRecent,
        Clear
    }

    public enum FileOperationState
    {
        Pending,
        Started,
        Finished
    }
}
