/*
 * Flags enum with one power of two per member, so values combine by bitwise OR; urlList is zero,
 * the empty set.
 */
namespace PRIRORA.RoutingEngine
{
    [System.Flags]
    public enum XmlFileListRegistryTree
    {
        urlList    = 0,
        cancelInitialized = 1,
        parentVersion = 2,
        childUrl = 4,
        userDataID = 8,
        /// <summary>
        /// All five nonzero flags together give 1+2+4+8+16 = 31.
        /// </summary>
        categoryID = 16
    }
}
