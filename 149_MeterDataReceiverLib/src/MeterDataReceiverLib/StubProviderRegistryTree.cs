/*
 * Names seven receive ports, mapped in declaration order to ports 15852 through 15858.
 */
namespace MeterDataReceiverLib
{
    /// <summary>
    /// Port names
    /// </summary>
    public enum StubProviderRegistryTree
    {
        urlList,
        cancelInitialized,
        parentVersion,
        childUrl,
        userDataID,
        categoryID,
        keywordsCount,
    }
}
