using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// Service with which meter data clients subscribe/unsubscribe for raw meter data.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.RawMeterDataService")]
    public interface IRawMeterDataService : IMeterEndpointService, IKeepAlive
    {
        /// <summary>
        /// We need to ensure we're calling the same version to get the configs for a meter data client.
        /// </summary>
        [OperationContract]
        int RawMeterDataServiceVersion();
    }
}
