using System;
using System.Diagnostics;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Client to communicate with the remote SystemStartSequencerPelberia service
    /// </summary>
    internal class SystemStartSequencerPelberiaClient : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="endpointUri">URI endpoint for service</param>
        public SystemStartSequencerPelberiaClient(Uri endpointUri)
        {
            m_identData = new PelberiaRemoteIdentification(PRIRORA.NetworkUtils.HostNetworkInfo.Instance.GetMainIpAddress(), Guid.NewGuid());
            m_callback = new SystemStartSequencerPelberiaCallback(m_identData.RemoteGuid);
            m_managedClient = new SystemStartSequencerPelberiaManagedClient(endpointUri, m_callback);
            m_managedClient.ManagedClient.HasFaultedOrClosed += OnClientFaultedOrClosed;
        }

        /// <summary>
        /// Clients Guid
        /// </summary>
        public Guid Guid { get { return m_identData.RemoteGuid; } }

        /// <summary>
        /// Remote IP address of server connected to
        /// </summary>
        public string IpAddress { get { return m_managedClient.ManagedClient.Address.Host; } }

        /// <summary>
        /// Callback object passed in connection to server
        /// </summary>
        public SystemStartSequencerPelberiaCallback Callback { get { return m_callback; } }

        /// <summary>
        /// Returns true if client is connected to the server, false otherwise
        /// </summary>
        public bool IsConnected { get { return m_managedClient.ManagedClient.ConnectedOk; } }

        public override string ToString()
        {
            return string.Format("GUID:{0} IsConnected:{1} ConnectionStatus:{2} Disposed:{3}", Guid, IsConnected, m_connectionStatus, m_disposed);
        }

        /// <summary>
        /// Closes the client connection        
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_managedClient != null)
                {
                    m_managedClient.ManagedClient.HasFaultedOrClosed -= OnClientFaultedOrClosed;
                    m_managedClient.Dispose();
                    m_managedClient = null;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SystemStartSequencerPelberiaCallback Close encountered exception {0}", e.Message);
            }
        }


        /// <summary>
        /// Dispose implementation
        /// </summary>
        /// <param name="disposing">Set to true to finalize all objects</param>
        void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Close();
                }
            }
            m_disposed = true;
        }


        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Tries to register and determine the server version number.
        /// </summary>
        /// <returns>returns true if successful</returns>
        bool TryRegister()
        {
            if (m_connectionStatus < 0)
            {
                m_connectionStatus = RegisterWithServer();
            }

            // Note that the status will be >= 0 if it already is, or it was just changed up above
            if (m_connectionStatus >= 0)
            {
                // If we already have the server info, use it
                if (m_serverInfo == null)
                {
                    m_serverInfo = ServerInfo();
                }
            }
            else
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Called by ManagedClient if hosting communications object faults or closes
        /// </summary>
        /// <param name="sender">Source sender</param>
        /// <param name="eventArgs">Event parameters</param>
        private void OnClientFaultedOrClosed(object sender, EventArgs eventArgs)
        {
            lock (m_managedClient.ManagedClient)
            {
                m_managedClient.ManagedClient.Close();
            }
        }
        /// <summary>
        /// Registers for event notifications with the connected server, 
        /// using locally known call back objects
        /// </summary>
        /// <returns>Operation status, -1 indicates failure, otherwise success</returns>
        public int RegisterWithServer()
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            return m_managedClient.ManagedClient.Client.Subscribe(m_identData);
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "RegisterWithServer encountered WCF exception {0}", e.Message);
                    }
                }
            }            
            return NegativeConnectionStatus;
        }

        /// <summary>
        /// Returns information describing the connected server
        /// </summary>
        /// <returns>Server info object, null indicates failure</returns>
        public PelberiaServerIdentification ServerInfo()
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            return m_managedClient.ManagedClient.Client.ServerInfo();
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ServerInfo encountered WCF exception {0}", e.Message);
                    }
                }
            }            
            return null;
        }

        /// <summary>
        /// Requests that the server produce a stack dump
        /// </summary>
        public void RequestServerStackDump()
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            if (TryRegister() && m_serverInfo.ServerVersion >= 1)
                            {
                                m_managedClient.ManagedClient.Client.RequestStackDump();
                            }
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "RequestServerExit encountered WCF exception {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Requests that the server stop and/or shutdown its host machine
        /// </summary>
        public void RequestServerExit(bool shutdown)
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            if (TryRegister() && m_serverInfo.ServerVersion >= 1)
                            {
                                m_managedClient.ManagedClient.Client.RequestExit(shutdown);
                            }
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "RequestServerExit encountered WCF exception {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Requests a network group info from the remote server
        /// </summary>
        public PelberiaRemoteNetworkGroupInfo RequestNetworkGroupInfo()
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            if (TryRegister() && m_serverInfo.ServerVersion >= 3)
                            {
                                return m_managedClient.ManagedClient.Client.RequestNetworkGroupInfo();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "RequestNetworkGroupInfo encountered WCF exception {0}", e.Message);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Requests a machine info from the remote server
        /// </summary>
        public PelberiaRemoteMachineInfo RequestMachineInfo()
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            if (TryRegister() && m_serverInfo.ServerVersion >= 4)
                            {
                                return m_managedClient.ManagedClient.Client.RequestMachineInfo();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "RequestMachineInfo encountered WCF exception {0}", e.Message);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Requests any new log file(s) from the server
        /// </summary>
        /// <param name="ignoreFileList">List of filenames to ignore</param>
        public PelberiaRemoteLogFile RequestNextLog(System.Collections.Generic.IEnumerable<string> ignoreFileList=null)
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            if (TryRegister() && m_serverInfo.ServerVersion >= 1)
                            {
                                // First get the log info
                                PelberiaRemoteLogFileInfo info = m_managedClient.ManagedClient.Client.RequestNextLogInfo(ignoreFileList);
                                if (info != null)
                                {
                                    // The size of a single message is limited so we need to read the log in chunks
                                    System.Collections.Generic.List<PelberiaRemoteLogFileSection> sections = new System.Collections.Generic.List<PelberiaRemoteLogFileSection>();
                                    for (long index = 0; index < info.FileLength; index += MaximumLogDataMessageSize)
                                    {
                                        PelberiaRemoteLogFileSection section = m_managedClient.ManagedClient.Client.RequestNextLogSection(info.FileName, index, MaximumLogDataMessageSize);
                                        if (section == null)
                                        {
                                            break;
                                        }
                                        sections.Add(section);
                                    }

                                    if (sections.Count > 0)
                                    {
                                        // Combine the segments into a single file
                                        return new PelberiaRemoteLogFile(info, sections);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "RequestNextLog encountered WCF exception {0}", e.Message);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Report a saved log to the remote server
        /// </summary>
        /// <param name="filename">Filename of the saved log, full path</param>
        public void ReportSavedLog(string filename)
        {
            lock (m_managedClient.ManagedClient)
            {
                if(m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            if (TryRegister() && m_serverInfo.ServerVersion >= 1)
                            {
                                m_managedClient.ManagedClient.Client.ReportSavedLog(filename);
                            }
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ReportSavedLog encountered WCF exception {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Requests the server version
        /// </summary>
        public int Version()
        {
            lock (m_managedClient.ManagedClient)
            {
                if (m_managedClient.ManagedClient.ConnectedOk)
                {
                    try
                    {
                        lock (m_managedClient.ManagedClient.ClientLock)
                        {
                            return m_managedClient.ManagedClient.Client.Version();
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ReportSavedLog encountered WCF exception {0}", e.Message);
                    }
                }
            }
            return 0;
        }

        #region Implementation

        /// <summary>
        /// The managed client we hold
        /// </summary>
        SystemStartSequencerPelberiaManagedClient m_managedClient;
        /// <summary>
        /// Callback object passed to the service
        /// </summary>
        readonly SystemStartSequencerPelberiaCallback m_callback;     
        ///<summary>
        /// Local identification
        /// </summary>
        readonly PelberiaRemoteIdentification m_identData;
        /// <summary>
        /// Remote registration status
        /// </summary>
        private int m_connectionStatus = NegativeConnectionStatus;
        /// <summary>
        /// Remote server identification
        /// </summary>
        PelberiaServerIdentification m_serverInfo = null;
        /// <summary>
        /// True if the object is disposed
        /// </summary>
        bool m_disposed;

        /// <summary>
        /// Connection status indicating failure
        /// </summary>
        private const int NegativeConnectionStatus = -1;

        /// <summary>
        /// The maximum size of a log data message in bytes
        /// </summary>
        private const int MaximumLogDataMessageSize = short.MaxValue;

        /// <summary>
        /// Class name used in trace statements
        /// </summary>
        const string s_ClassName = "SystemStartSequencerPelberiaClient";

        /// <summary>
        /// Trace source
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource(s_ClassName, SourceLevels.Information);

        #endregion
    }

}
