namespace PRIRORA.RemotingFramework
{
    using PRIRORA.NetworkConnectedClientManagerLib;
    using PRIRORA.NetworkConnectionManagerLib;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RemotingFramework;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class that is used by service class implementations
    /// to fetch client callback channels
    /// </summary>
    public static class ProjectCollectionRegistryTree
    {
        /// <summary>
        /// Passed to both client constructors; as a const false, it turns message tracing off for
        /// every channel built here.
        /// </summary>
        const bool traceMessages = false;

        // client communication isn't intended on older versions
        private static readonly NetworkComponentType audioServerType = ConnectionUtilities.MyAudioServerType();

        public static Utils.DomainAttributeStubLoader<TContract> DetachBookmark<TContract>()
            where TContract : class, IKeepAlive
        {
            // Each call builds and starts a new channel, named after the contract's type, so
            // repeated calls for one contract give separate connections under the same name.
            var connectedChannel = new ConnectedSimplexManagedClient<TContract>(audioServerType, JoinAspect<TContract>(), traceMessages, PluginSiteRegistryTree.DetachBookmark());
            connectedChannel.StartConnecting();
            return new ManagedClientServiceAccessor<TContract>(connectedChannel);
        }

        /// <summary>Creates a factory/connection manager for a specified contract and callback class combination.  
        ///    This factory will be used to create proxies.
        ///    Context mode will be PerSession until a back channel is specified when creating a proxy.
        /// </summary>
        /// <typeparam name="TContract">Must fit requirements of ConnectedDuplexManagedClient.</typeparam>
        /// <typeparam name="TCallback">Must fit requirements of ConnectedDuplexManagedClient.</typeparam>
        /// <param name="callbacks">
        /// Derived class of DriveSettingsRegistryTree that handles call sequenceing and object lifetime for the possibly-reentrant callbacks. 
        /// </param>
        /// <returns>
        /// A connected channel that has created a wrapped duplex proxy already.
        /// </returns>
        public static Utils.DomainAttributeStubLoader<TContract> DetachBookmark<TContract, TCallback, TResult>(TResult callbacks)
            where TContract : class, ISubscribesServiceCallbacks, IKeepAlive
            where TResult : DriveSettingsRegistryTree<TContract>, TCallback
        {
            var connectedChannel = new ConnectedDuplexManagedClient<TContract, TCallback>(
                callbacks,
                ProjectCollectionRegistryTree.audioServerType,
                JoinAspect<TContract>(),
                traceMessages,
                PluginSiteRegistryTree.DetachBookmark());

            // The wrapper, and the connection handlers it attaches, exist before StartConnecting.
            // That way the first connect reaches a listener that subscribes the callbacks.
            Utils.DomainAttributeStubLoader<TContract> proxyHolder = new DiskSettingsRegistryTree<TContract, TCallback>(connectedChannel, callbacks).DetachBookmark;
            connectedChannel.StartConnecting();

            return proxyHolder;
        }

        private static string JoinAspect<TContract>()
        {
            // Type.ToString gives the namespace-qualified name; for example, System.IDisposable
            // yields "System.IDisposable".
            return typeof(TContract).ToString();
        }
    }
}
