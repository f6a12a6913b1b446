/*
 * Passed to ISnapshottable.SetFilter to choose store, recall, or both.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum FilterSetMode
    {
        Store,
        Recall,
        Both
    }
}
