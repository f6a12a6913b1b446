namespace PRIRORA.RemotingFramework
{
    using System;

    using Utils;

    /// <summary>
    ///   Binds together a WCF service and it's service contract.
    ///   Can be used to power code that starts a NetworkService with a specific service implementation
    ///   and service contract.
    /// </summary>
    /// <typeparam name="TService">Service implementation.</typeparam>
    /// <typeparam name="TContract">Service contract.</typeparam>
    public class StreamCollectionRegistryTree<TService, TContract> : ControlStreamRegistryTree
    where TService : class, TContract
    {
        /// <summary>
        /// These are explicit implementations, so the types are reachable only through a
        /// ControlStreamRegistryTree reference, not on the class itself.
        /// </summary>
        System.Type ControlStreamRegistryTree.ConnectWindow
        {
            get
            {
                return typeof(TService);
            }
        }

        System.Type ControlStreamRegistryTree.TestStream
        {
            get
            {
                return typeof(TContract);
            }
        }
    }
}
