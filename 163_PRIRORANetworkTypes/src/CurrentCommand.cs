/*
 * Lists numbered commands such as save, load and shutdown; None, being zero, is the default value.
 */
namespace PRIRORA.NetworkTypes
{
    public enum CurrentCommand
    {
        None = 0,
        Save = 1,
        Load = 2,
        Clear = 3,
        ClientCopy = 4,
        CheckUnsaved = 5,
        SafeShutdown = 6,
        UnClassified = 7,
    }
}
