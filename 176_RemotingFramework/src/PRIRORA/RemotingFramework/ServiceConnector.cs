using System;

using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Utility to create clients and connect to intra-machine services
    /// </summary>
    public static class ServiceConnector
    {
        /// <summary>
        /// Reliable sessions are off for the connection, separate from the reliable session
        /// configured on the TCP binding.
        /// </summary>
        private const bool UseReliableSession = false;
        private static readonly NetworkComponentType componentType = ConnectionUtilities.MyAudioServerType();

        /// <summary>
        /// Configures the client layer for connection to a remote service and returns the object to be used for making calls to the service
        /// </summary>
        /// <typeparam name="TServiceContract">Type of the service contract</typeparam>
        /// <returns>Returns a <see cref="IAccessesService{TService}" /> object to access the service</returns>
        public static IAccessesService<TServiceContract> ConfigureConnectionToRemoteService<TServiceContract>()
            where TServiceContract : class, IKeepAlive
        {
            // Create the ConnectedManagedClient and connect to the service host
            var connectedManagedClient = new ConnectedSimplexManagedClient<TServiceContract>(
                componentType,
                ServiceConnector.GetServiceName<TServiceContract>(),
                UseReliableSession,
                ServiceBindingsBuilder.BuildBindings());

            // StartConnecting starts the connection process; the accessor returned below may be
            // used before a connection exists.
            connectedManagedClient.StartConnecting();

            // Create the ManagedClientServiceAccessor and return it to the caller
            var clientManager = new ManagedClientServiceAccessor<TServiceContract>(connectedManagedClient);
            return clientManager;
        }

        /// <summary>
        /// Configures the client layer for connection to a remote service and also specifies other parameters such as
        /// auto-reconnect and callbacks for the connection. Returns the object to be used for making calls to the
        /// service
        /// </summary>
        /// <typeparam name="TServiceContract">Type of the service contract</typeparam>
        /// <typeparam name="TCallbackContract">Type of the service callback contract</typeparam>
        /// <typeparam name="TCallbackImplementation">Type of the callback implementation</typeparam>
        /// <returns>Returns a <see cref="IAccessesService{TService}" /> object to access the service</returns>
        public static IAccessesService<TServiceContract> ConfigureConnectionToRemoteService<TServiceContract, TCallbackContract, TCallbackImplementation>(TCallbackImplementation serviceCallback)
            where TServiceContract : class, ISubscribesServiceCallbacks, IKeepAlive
            where TCallbackContract : class
            where TCallbackImplementation : ServiceCallback<TServiceContract>, TCallbackContract
        {
            PriroraAssert.Assert(serviceCallback != null, "serviceCallback != null");

            // Create the ConnectedManagedClient and connect to the service host
            var connectedManagedClient = new ConnectedDuplexManagedClient<TServiceContract, TCallbackContract>(
                serviceCallback,
                componentType,
                ServiceConnector.GetServiceName<TServiceContract>(),
                UseReliableSession,
                ServiceBindingsBuilder.BuildBindings());

            // The connector must be built before StartConnecting so its handlers see the first
            // connected event.
            var serviceAccessor = new ManagedServiceCallbackConnector<TServiceContract, TCallbackContract>(connectedManagedClient, serviceCallback);
            var serviceAccessorInterface = serviceAccessor.ServiceAccessor;

            connectedManagedClient.StartConnecting();
            return serviceAccessorInterface;
        }

        /// <summary>
        /// The name of the service is defined by its full typename.
        /// </summary>
        private static string GetServiceName<T>()
        {
            // Client and host must use the same full type name, so renaming or moving the contract
            // type changes the endpoint name.
            return typeof(T).ToString();
        }
    }
}
