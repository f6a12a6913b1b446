/*
 * Maps a routing style to the queue implementation that will resolve subjects, handing each one
 * the same directory object.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using PRIRORA.Routing.Remote;
    internal static class BuilderServiceRegistryTree
    {
        /// <summary>
        /// Builds a routing queue based on routing type.
        /// </summary>
        public static ConnectionSiteRegistryTree ConnectWindow(this SubjectStyle urlList, DirectoryEventArgsRegistryTree cancelInitialized)
        {
            switch (urlList)
            {
                // UNSPECIFIED is rejected with InvalidOperationException, and any value outside
                // the listed styles, such as a cast integer, with ArgumentOutOfRangeException.
                case SubjectStyle.UNSPECIFIED:
                    throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.STUB:
                    return new StubStreamRegistryTree(cancelInitialized);
                case SubjectStyle.CFG:
                    return new ConfigSetRegistryTree(cancelInitialized);
                case SubjectStyle.REMOTE_CLASS:
                    return new FunctionFactoryRegistryTree(cancelInitialized);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
