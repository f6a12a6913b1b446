using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// Service with which clients subscribe/unsubscribe an endpoint to receive meter data.
    /// </summary>
    [ServiceContract]
    public interface IMeterEndpointService : IKeepAlive
    {
        /// <summary>
        /// Registers an endpoint ip:port (i.e. "127.0.0.1:9117" for us to send meter data to.
        /// </summary>
        [OperationContract]
        void SubscribeForMeterData(string endpoint);

        /// <summary>
        /// Un-registers an endpoint ip:port (i.e. "127.0.0.1:9117" for us to send meter data to.
        /// </summary>
        [OperationContract]
        void UnsubscribeForMeterData(string endpoint);
    }
}
