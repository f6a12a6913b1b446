/*
 * Run states stored as int, from NotStarted (0) through Cancelling (3).
 */
namespace Project
{
    public enum AssemblyHelperRegistryTree: int
    {
        NotStarted = 0,
        TunerMemory,
        Running,
        Cancelling,
    }
}
