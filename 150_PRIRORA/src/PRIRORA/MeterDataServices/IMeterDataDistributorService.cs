using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// This is a small interface that allows any process on the system to request meter data from the @MeterDataManager.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.MeterDataDistributorService")]
    public interface IMeterDataDistributorService : IMeterEndpointService, IKeepAlive
    {
        /// <summary>
        /// A version number that lets clients check they are calling a compatible distributor
        /// service.
        /// </summary>
        [OperationContract]
        int MeterDataDistributorServiceVersion();
    }
}
