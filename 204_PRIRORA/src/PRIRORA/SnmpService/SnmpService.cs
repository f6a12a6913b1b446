using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;

namespace PRIRORA.SnmpService
{
    /// <summary>
    /// Implements the ISnmpService which is the WCF Duplex Service that allows the SnmpServiceClient
    /// to continuously push SysHealthData to this class.
    /// This is just a pass through, it will pass the SysHealthData to the Singleton DataCache in SystemHealthMonitor.DataCache for
    /// storage.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SnmpService : KeepAliveService, ISnmpService
    {
        /// <summary>
        /// Trace for logging.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SnmpService", SourceLevels.Information);

        /// <summary>
        /// Increment this when the functionality in this file changes.
        /// </summary>
        private const int CurrentVersion = 1;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public SnmpService()
        {
        }

        #region Implementation of ISnmpService

        /// <summary>
        /// Gets the version number for this file.
        /// </summary>
        /// <returns>The version number for this file.</returns>
        public int SnmpServiceVersion()
        {
            return CurrentVersion;
        }

        /// <summary>
        /// Called by the SnmpServiceClientManager in SnmpServiceManager to periodically send SysHealthData to this method.
        /// </summary>
        /// <param name="systemHealthInfoType">The SystemHealthInfoType of the data, like Version or ApplicationStatus.</param>
        /// <param name="sysHealthData">The SysHealthDataType of the data, like VersionType or ApplicationStatusType.</param>
        public void SendData(SysHealthInfoType systemHealthInfoType, SysHealthDataType sysHealthData)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SnmpService.SendData");

                Singleton<DataCache>.Instance.UpdateDataCache(systemHealthInfoType, sysHealthData);
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SnmpService.SendData: Encountered exception: {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        #endregion
    }
}
