/*
 * Enumeration with two named values, numbered zero and one by default.
 */
namespace PRIRORA.MeterSlotsLib
{
    public enum PackageLoaderRegistryTree
    {
        urlList,
        cancelInitialized
    }
}
