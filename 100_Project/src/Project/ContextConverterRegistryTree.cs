/*
 * Three progress states, Pending, Running and Success, valued 0 to 2.
 */
namespace Project
{
    public enum ContextConverterRegistryTree
    {
        Pending,
        Running,
        Success,
    }
}
