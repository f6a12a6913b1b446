using System;
using System.ServiceModel;

using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    ///     Manages the state of a service subscription tied to the connection of the given connected duplex managed client,
    ///     and also acts as a dispatcher to the service passed in via <see cref="ServiceAccessor" />
    /// </summary>
    /// <typeparam name="TServiceContract">The type of the service contract to register the callback for</typeparam>
    /// <typeparam name="TServiceCallbackContract">The service callback type </typeparam>
    public class ManagedServiceCallbackConnector<TServiceContract, TServiceCallbackContract>
        where TServiceContract : class, ISubscribesServiceCallbacks, IKeepAlive
        where TServiceCallbackContract : class
    {
        /// <summary>
        ///     The accessor allowing to invoke methods on the <see cref="ConnectedManagedClient.ServiceProxy" />
        ///     provided by the connected duplex managed client
        /// </summary>
        private readonly IAccessesService<TServiceContract> serviceAccessor;

        /// <summary>
        ///     Handle callback subscription and unsubscription
        /// </summary>
        private readonly ServiceCallback<TServiceContract> serviceCallback;

        /// <summary>
        /// Manages the state of a service subscription tied to the connection of the given connected duplex managed client
        /// </summary>
        /// <param name="connectedManagedClient">The client you create using <see cref="ServiceConnector.ConfigureConnectionToRemoteService{TServiceContract,TCallbackContract,TCallbackImplementation}" />.</param>
        /// <param name="serviceCallback">The callback instance living on the client</param>
        public ManagedServiceCallbackConnector(ConnectedDuplexManagedClient<TServiceContract, TServiceCallbackContract> connectedManagedClient,
                                               ServiceCallback<TServiceContract> serviceCallback)
        {
            PriroraAssert.Assert(connectedManagedClient != null, "connectedManagedClient is null");
            PriroraAssert.Assert(serviceCallback != null, "serviceCallback is null");

            // The accessor wraps the same client whose events are wired below, so subscription
            // calls go over that client's proxy.
            serviceAccessor = new ManagedClientServiceAccessor<TServiceContract, TServiceCallbackContract>(connectedManagedClient);
            this.serviceCallback = serviceCallback;

            // Handlers are attached before the Connected check, so a connection made between the
            // two steps still raises an event that subscribes.
            connectedManagedClient.PrepareForDisconnect += HandlePrepareForDisconnect;
            connectedManagedClient.ConnectionStateHasChanged += HandleConnectionStateChanged;

            if (connectedManagedClient.Connected())
            {
                // A client that is already connected raises no further connected event, so the
                // subscription is made here directly.
                UpdateCallbackSubscription();
            }
        }

        /// <summary>
        /// Used to dispatch calls to service proxy
        /// </summary>
        public IAccessesService<TServiceContract> ServiceAccessor { get { return serviceAccessor; } }

        /// <summary>
        /// Subscribes to a callback channel if the <see cref="ServiceCallback{TServiceContract}" /> does not consider itself subscribed
        /// </summary>
        /// <remarks>Keep this method private</remarks>
        private void UpdateCallbackSubscription()
        {
            ServiceAccessor.AccessService(SubscribeCallback);
        }

        /// <summary>
        /// Unsubscribe from a callback channel, if the <see cref="ServiceCallback{TServiceContract}" /> considers itself subscribed
        /// </summary>
        /// <remarks>Keep this method private</remarks>
        private void UnsubscribeCallback()
        {
            ServiceAccessor.AccessService(UnsubscribeCallback);
        }

        /// <summary>
        /// Dispatch an event to unsubscribe from the callback service channel proxy
        /// </summary>
        private void HandlePrepareForDisconnect(object sender, EventArgs e)
        {
            // Unsubscribing happens before the disconnect, while the proxy can still reach the
            // service.
            UnsubscribeCallback();
        }

        /// <summary>
        /// Dispatch an event depending on whether the managed client is connected
        /// </summary>
        private void HandleConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.Connected)
            {
                UpdateCallbackSubscription();
            }
            else
            {
                // The link is already gone, so only local state is reset and no service call is
                // attempted.
                serviceCallback.HandleDisconnectedFromService();
            }
        }

        /// <summary>
        /// Subscribe to the service callbacks
        /// </summary>
        /// <param name="service">The service, provided by the <see cref="ServiceAccessor"/>.</param>
        private void SubscribeCallback(TServiceContract service)
        {
            // ServiceCallback skips this when it already considers itself subscribed, so repeated
            // connected events are harmless.
            serviceCallback.SubscribeToService(service);
        }

        /// <summary>
        /// Unsubscribe from the service callbacks
        /// </summary>
        /// <param name="service">The service, provided by the <see cref="ServiceAccessor"/>.</param>
        private void UnsubscribeCallback(TServiceContract service)
        {
            serviceCallback.UnsubscribeFromService(service);
        }
    }
}
