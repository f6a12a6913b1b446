/*
 * Defines the WCF contract clients call to start or stop receiving service callbacks.
 */
namespace PRIRORA.RemotingFramework
{
    using System.ServiceModel;
    [ServiceContract]
    public interface ISubscribesServiceCallbacks
    {
        [OperationContract]
        void SubscribeCallback();
        [OperationContract]
        void UnsubscribeCallback();
    }
}
