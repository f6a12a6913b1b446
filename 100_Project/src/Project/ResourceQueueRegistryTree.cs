/*
 * Run states stored as int: NotStarted (0), Running, Pausing and DisplayWorking (3).
 */
namespace Project
{
    public enum ResourceQueueRegistryTree: int
    {
        NotStarted = 0,
        Running,
        Pausing,
        DisplayWorking,
    }
}
