/*
 * Queue lifecycle states of a command, numbered upward from zero.
 */
namespace PRIRORA.ProjectLib.Interfaces
{
    public enum CommandState
    {
        CommandPending = 0,
        RemovedFromQueue,
        CommandExecuting,
        CommandFinished
    }
}
