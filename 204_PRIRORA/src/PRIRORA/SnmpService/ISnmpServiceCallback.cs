using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.SnmpService
{
    /// <summary>
    /// Interface used for WCF Duplex Service callbacks between the SnmpService and the SnmpClientCallback
    /// in SnmpClientManager (Used for continuous data transfer)
    /// </summary>
    [ServiceContract]
    public interface ISnmpServiceCallback : IKeepAlive
    {
        /// <summary>
        /// Get the version number of this file.
        /// </summary>
        /// <returns>Int corresponding to version</returns>
        [OperationContract]
        int SnmpCallbackVersion();
    }
}
