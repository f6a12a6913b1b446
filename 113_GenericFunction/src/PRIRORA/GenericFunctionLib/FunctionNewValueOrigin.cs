/*
 * Labels a new value's source; every call shown here passes Unknown.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum FunctionNewValueOrigin
    {
        Unknown,
        SnapshotRecall,
        DynamicAutomationPlayback
    }
}
