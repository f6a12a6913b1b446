/*
 * Four named constants numbered consecutively from 0 to 3.
 */
namespace PRIRORA.IODevice
{
    public enum QueueSerializerServerLayout
    {
        nextPropStore = 0,
        syncObjectCache = 1,
        activeManager = 2,
        wrapperDisposed = 3
    }
}
