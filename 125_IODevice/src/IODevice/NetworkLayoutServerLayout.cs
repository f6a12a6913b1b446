/*
 * Six named constants with explicit values that are spaced unevenly and rise in declaration order.
 */
namespace PRIRORA.IODevice
{
    public enum NetworkLayoutServerLayout
    {
        nextPropStore = 0xac44,
        syncObjectCache = 0xbb80,
        activeManager = 0x15888,
        wrapperDisposed = 0x17700,
        firstName = 0x2b110,
        filterInitialized = 0x2ee00
    }
}
