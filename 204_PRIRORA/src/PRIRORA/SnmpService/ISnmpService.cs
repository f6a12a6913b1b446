using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.SystemHealthMonitor;

namespace PRIRORA.SnmpService
{
    /// <summary>
    /// WCF Duplex Service Interface that this service will implement.
    /// SnmpService is used to send SysHealthData through the SnmpService, through here it is sent to the DataCache in
    /// SystemHealthMonitor for persisting information about GCVs running.  Used for statistics.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.SnmpService", Name = "SnmpService",
        CallbackContract = typeof(ISnmpServiceCallback))]
    public interface ISnmpService : IDuplexKeepAlive
    {
        /// <summary>
        /// Get the version number of this file.
        /// </summary>
        /// <returns>Int corresponding to version</returns>
        [OperationContract]
        int SnmpServiceVersion();

        /// <summary>
        /// Sends a SystemHealthInfoType along with it's corresponding SysHealthDataType data object
        /// through here on to the SystemHealthMonitor's DataCache for persisting.
        /// </summary>
        /// <param name="systemHealthInfoType"></param>
        /// <param name="sysHealthData"></param>
        [OperationContract]
        void SendData(SysHealthInfoType systemHealthInfoType, SysHealthDataType sysHealthData);
    }
}
