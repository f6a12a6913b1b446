using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;

namespace PRIRORA.SnmpService
{
    /// <summary>
    /// Uses a NetworkConnectedClientManager to connect to an ISnmpService and also
    /// collects data sources from SystemHealthMonitor and runs a Thread to push them
    /// at regular intervals to the ISnmpService
    /// </summary>
    public class SnmpServiceClientManager
    {
        /// <summary>
        /// TraceSource for logging
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SnmpServiceClientManager", SourceLevels.Information);

        /// <summary>
        /// How often in milliseconds to send data to SnmpService
        /// </summary>
        private const int UpdateMilliseconds = 5 * 1000;

        /// <summary>
        /// Used to connect to the SnmpService across the network.
        /// </summary>
        private readonly ConnectedDuplexManagedClient<ISnmpService, ISnmpServiceCallback> m_connectedManagedClient;

        /// <summary>
        /// Callbacks from the SnmpService come here.
        /// </summary>
        private readonly SnmpClientCallbackHandler m_callbackInterface;

        /// <summary>
        /// This Thread polls the DataSources and sends them to the SnmpService when it runs.
        /// </summary>
        private readonly Timer m_pollingThread;

        /// <summary>
        /// This is a map of DataSources registered by users of SnmpServiceClientManager.
        /// </summary>
        private readonly Dictionary<SysHealthInfoType, DataCache.GetDataDelegate> m_dataSources = new Dictionary<SysHealthInfoType, DataCache.GetDataDelegate>();

        /// <summary>
        /// LockObject for accessing the DataSources map.
        /// </summary>
        private readonly object m_dataSourcesLockObject = new object();

        public SnmpServiceClientManager(NetworkComponentType serviceNetworkComponentType)
        {
            s_trace.TraceEvent(TraceEventType.Information, string.Format("Creating SnmpClientManager to connect to service in {0}", serviceNetworkComponentType));

            // Set the NCM to ignore the EndpointMaster and MachineEndpoint.
            NetworkConnectionManager.Instance.SetServiceToIgnoreEndpointMasterOrMachine(serviceNetworkComponentType, typeof(ISnmpService).ToString());

            m_callbackInterface = new SnmpClientCallbackHandler();
            m_connectedManagedClient = new ConnectedDuplexManagedClient<ISnmpService, ISnmpServiceCallback>(m_callbackInterface,
                serviceNetworkComponentType, typeof(ISnmpService).ToString(), false,
                new Binding[] { new NetTcpBinding { Security = { Mode = SecurityMode.None } } });

            m_connectedManagedClient.BehaviorReplacer = new ProtoBufBehaviourReplacer();
            m_connectedManagedClient.ConnectionStateHasChanged += ConnectedManagedClient_ConnectionStateHasChanged;
            m_connectedManagedClient.StartConnecting();

            m_pollingThread = new Timer(DataSourcePollingThread_function, null, 0, Timeout.Infinite);
        }

        #region Private Methods
        /// <summary>
        /// Return a copy of the current map of DataSources to avoid deadlock situations because it would
        /// not be possible to lock both m_connectedManagedClient and m_dataSourcesLockObject.
        /// </summary>
        /// <returns></returns>
        private Dictionary<SysHealthInfoType, DataCache.GetDataDelegate> GetDataSources()
        {
            lock (m_dataSourcesLockObject)
            {
                return new Dictionary<SysHealthInfoType, DataCache.GetDataDelegate>(m_dataSources);
            }
        }

        /// <summary>
        /// Callback method for when the WCF Duplex connection to the SnmpService changes state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Whether or not the connection is connected and whether or not it is faulted.</param>
        private void ConnectedManagedClient_ConnectionStateHasChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, String.Format("Snmp Client connection has changed. Connected: {0}, Faulted: {1}", e.Connected, e.Faulted));

            if (e.Connected)
            {
                StartPollingDataSources();
            }
            else
            {
                StopPollingDataSources();
            }
        }

        /// <summary>
        /// Method that registers a DataSource with SnmpServiceClientManager.  The DataSource will be
        /// obtained periodically and sent to the SnmpService.
        /// </summary>
        /// <param name="infoType">The type of info that the DataSource provides.</param>
        /// <param name="getDataDelegate">The delegate that gives SnmpServiceClientManager access to the DataSource.</param>
        public void RegisterRemoteDataSource(SysHealthInfoType infoType, DataCache.GetDataDelegate getDataDelegate)
        {
            s_trace.TraceEvent(TraceEventType.Information, String.Format("Registering GetDataDelegate for {0}", infoType));

            lock (m_dataSourcesLockObject)
            {
                PriroraAssert.Assert(!m_dataSources.ContainsKey(infoType), String.Format("Already registered a DataSource for {0}", infoType));
                m_dataSources.Add(infoType, getDataDelegate);
            }
        }

        /// <summary>
        /// Start sending data to the SnmpService.
        /// </summary>
        private void StartPollingDataSources()
        {
            s_trace.TraceEvent(TraceEventType.Information, "Starting polling datasources");
            m_pollingThread.Change(0, UpdateMilliseconds);
        }

        /// <summary>
        /// Stop sending data to the SnmpService.
        /// </summary>
        private void StopPollingDataSources()
        {
            s_trace.TraceEvent(TraceEventType.Information, "Stopping polling datasources");
            m_pollingThread.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a background thread, collect the DataSources and sends them to the SnmpService.
        /// </summary>
        /// <param name="state"></param>
        private void DataSourcePollingThread_function(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SnmpServiceClientManager.PollDataSources");

                foreach (KeyValuePair<SysHealthInfoType, DataCache.GetDataDelegate> i in GetDataSources())
                {
                    SysHealthDataType data = i.Value();
                    s_trace.TraceEvent(TraceEventType.Verbose, string.Format("Polled {0} and got {1}", i.Key, data));
                    SendDataToService(i.Key, data);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, String.Format("PollDataSources failed with {0}", e));
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Send SysHealthData to the SnmpService via the NetworkConnectedClient.
        /// </summary>
        /// <param name = "systemHealthInfoType">The SystemHealthInfoType of the supplied SysHealthDataType.</param>
        /// <param name = "sysHealthData">The SysHealthDataType corresponding to the supplied SysHealthInfoType.</param>
        private void SendDataToService(SysHealthInfoType systemHealthInfoType, SysHealthDataType sysHealthData)
        {
            try
            {
                lock (m_connectedManagedClient)
                {
                    if (m_connectedManagedClient.Connected())
                    {
                        // The lock here prevents the client from being closed (on another thread) inside an unsuccessful connection attempt
                        // before it has a chance to be used.
                        lock (m_connectedManagedClient.ClientLock)
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, String.Format("SendDataToService: Sending data for {0} via WCF connection.", systemHealthInfoType));
                            m_connectedManagedClient.Client.SendData(systemHealthInfoType, sysHealthData);
                        }
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "SendDataToService: client isn't conected yet.");
                    }
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("SendDataToService failed with {0}", ex));
            }
        }
        #endregion
    }
}
