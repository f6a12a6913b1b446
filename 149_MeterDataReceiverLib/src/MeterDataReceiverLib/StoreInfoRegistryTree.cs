/*
 * Maps each of the seven port names to a fixed UDP port, 15852 to 15858 in declaration order,
 * through an extension method that the receiver uses to pick the local port it binds to on any
 * address.
 */
namespace MeterDataReceiverLib
{
    /// <summary>
    /// Port configuration
    /// </summary>
    public static class StoreInfoRegistryTree
    {
        /// <summary>
        /// Port numbers of the ports
        /// </summary>
        /// <param name="urlList"></param>
        /// <returns></returns>
        public static int ConnectWindow(this StubProviderRegistryTree urlList)
        {
            switch(urlList)
            {
                case StubProviderRegistryTree.urlList:
                    return 15852;
                case StubProviderRegistryTree.cancelInitialized:
                    return 15853;
                case StubProviderRegistryTree.parentVersion:
                    return 15854;
                case StubProviderRegistryTree.childUrl:
                    return 15855;
                case StubProviderRegistryTree.userDataID:
                    return 15856;
                case StubProviderRegistryTree.categoryID:
                    return 15857;
                case StubProviderRegistryTree.keywordsCount:
                    return 15858;
                // A value outside the declared names, such as an integer 7 cast to the enum,
                // yields -1, and building the receive endpoint from -1 throws, so setup traces an
                // error and nothing is received.
                default:
                    return -1;
            }
        }
    }
}
