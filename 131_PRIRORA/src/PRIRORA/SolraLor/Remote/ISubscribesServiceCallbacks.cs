namespace PRIRORA.SolraLor.Remote
{
    using System.ServiceModel;

    /// <summary>
    /// Defines the interface which is used by services to provide callback instances to the service.
    /// </summary>
    [ServiceContract]
    public interface ISubscribesServiceCallbacks
    {
        /// <summary>
        /// Called by the client when the client is subscribing to the service.
        /// </summary>
        [OperationContract]
        void SubscribeCallback();

        /// <summary>
        /// Called by the client when the client is unsubscribing from the service.
        /// </summary>
        [OperationContract]
        void UnsubscribeCallback();
    }
}
