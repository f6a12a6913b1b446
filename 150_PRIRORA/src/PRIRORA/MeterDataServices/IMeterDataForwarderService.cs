using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// Service with which meter data clients subscribe/unsubscribe for meter data from a meter data forwarder.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.MeterDataForwarderService")]
    public interface IMeterDataForwarderService : IMeterEndpointService, IKeepAlive
    {
        /// <summary>
        /// We need to ensure we're calling the same version to get the configs for a meter data client.
        /// </summary>
        [OperationContract]
        int MeterDataForwarderServiceVersion();
    }
}
