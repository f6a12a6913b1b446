/*
 * Four command states: pending, removed from queue, executing and finished.
 */
namespace PRIRORA.ProjectLib
{
	public enum CommandState
	{
		CommandPending,
		RemovedFromQueue,
		CommandExecuting,
		CommandFinished
	}
}
