/*
 * Keeps this machine's two meter data service clients, the raw client and the forwarder client,
 * connected or disconnected according to the machine's network rank and the surface connectivity
 * mode. The constructor creates both clients, hooks their host IP change events, starts a
 * background loop thread and registers console commands. The loop checks the wanted connections
 * every three seconds until the application shuts down. Each client's host IP change event is
 * raised again from the manager, so subscribers need only this singleton. The console commands
 * show the endpoint each client targets and can start the loop again after an exception has
 * stopped it.
 */
using MeterDataManager;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;

using System.Diagnostics;
using System.Threading;


namespace PRIRORA.MeterDataManager
{
    public sealed class MeterDataServiceClientsManager : Singleton<MeterDataServiceClientsManager>
    {
        /// <summary>
        /// Trace source shared by all instances for loop state and connection decisions, passing
        /// messages at Information level and above.
        /// </summary>
        static readonly SeverityTraceSource sTrace = new SeverityTraceSource("MeterDataServiceClientsManager", SourceLevels.Information);

        private readonly RawMeterDataServiceClient m_rawMeterDataServiceClient;
        private readonly MeterDataForwarderServiceClient m_meterDataForwarderServiceClient;
        /// <summary>
        /// Cached rank of this machine. It is read from the network group on each pass only while
        /// it is Unknown, so once a known rank is read it is never refreshed for the life of the
        /// manager.
        /// </summary>
        private MachineRank m_machineRank = MachineRank.Unknown;
        /// <summary>
        /// True while the loop thread is running. The loop sets it on entry and clears it in its
        /// finally block, so an exception that ends the loop lets StartConnectionLoop start a new
        /// one.
        /// </summary>
        private Boolean m_loopAlive;
        #region Public Events
        public event EventHandler<MeterDataServiceEndpointHostEventArgs> RawMeterServiceHostIpChanged;
        public event EventHandler<MeterDataServiceEndpointHostEventArgs> MeterDataForwarderServiceHostIpChanged;
        #endregion

        /// <summary>
        /// Two-column table used by the Show command, pairing a client's type name with the IP of
        /// the service endpoint it targets.
        /// </summary>
        static readonly Tabulator<(string, string)> eventTabulator = new Tabulator<(string, string)>(new[]
        {
            new ColumnDefinition<(string, string)>("Client Type", x => x.Item1),
            new ColumnDefinition<(string, string)>("IP address of service connected to", x => x.Item2)
        });

        #region Public Methods
        public Boolean IsConnectedToRawMeterDataService => m_rawMeterDataServiceClient.IsConnected;

        public Boolean IsConnectedToMeterDataForwarderService => m_meterDataForwarderServiceClient.IsConnected;
        #endregion

        #region Constructor
        /// <summary>
        /// Both event subscriptions are made before the loop starts, so a host IP change reported
        /// during the first connection attempt is already raised again from the manager.
        /// </summary>
        public MeterDataServiceClientsManager()
        {
            m_rawMeterDataServiceClient = new RawMeterDataServiceClient();
            m_rawMeterDataServiceClient.ServiceHostIpChanged += OnRawMeterDataServiceHostIpChanged;
            m_meterDataForwarderServiceClient = new MeterDataForwarderServiceClient();
            m_meterDataForwarderServiceClient.ServiceHostIpChanged += OnMeterDataForwarderServiceHostIpChanged;

            StartServiceConnectionLoop();
            RegisterCommands();
        }

        #endregion

        #region Host IP Changed Event Handlers
        /// <summary>
        /// Raises the client's event again with the manager as sender and passes the event args
        /// through unchanged.
        /// </summary>
        private void OnRawMeterDataServiceHostIpChanged(Object sender, MeterDataServiceEndpointHostEventArgs e)
        {
            RawMeterServiceHostIpChanged?.Invoke(this, e);
        }

        private void OnMeterDataForwarderServiceHostIpChanged(Object sender, MeterDataServiceEndpointHostEventArgs e)
        {
            MeterDataForwarderServiceHostIpChanged?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Only logs if the flag says a loop is already running. Otherwise it starts a named
        /// background thread, registered with ThreadManager, which does not keep the process alive
        /// at exit.
        /// </summary>
        private void StartServiceConnectionLoop()
        {
            if (!m_loopAlive)
            {
                sTrace.TraceEvent(TraceEventType.Information, 0, "Starting services connection loop.");
                var serviceConnectionLoopThread = new Thread(ServiceConnectionLoop)
                {
                    // omitting "Thread" from the name since it is redundant with the description
                    Name = "MeterDataServiceClientsManager Service Connection Loop",
                    IsBackground = true
                };
                ThreadManager.Add(serviceConnectionLoopThread);
                serviceConnectionLoopThread.Start();
            }
            else
            {
                sTrace.TraceEvent(TraceEventType.Information, 0, "Tried to start services connection, but it is already running.");
            }
        }

        /// <summary>
        /// Runs until the application reports shutdown and sleeps three seconds between passes. A
        /// pass calls connect or disconnect only when ConnectionStarted differs from the wanted
        /// state, so repeated passes with the same rank and mode do nothing beyond the checks.
        /// </summary>
        private void ServiceConnectionLoop()
        {
            try
            {
                ThreadManager.Add((String)null);
                m_loopAlive = true;
                while (!LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Check that we have not been unable to initialise our configuration, which will often indicate there is a DB communication error.
                    if (m_machineRank == MachineRank.Unknown)
                    {
                        // While the rank is still Unknown after this call, the final branch below
                        // drops both connections and the lookup is tried again on the next pass.
                        // If this call throws, the catch below ends the loop.
                        m_machineRank = NetworkGroupManager.Instance.GetMachineRank();
                    }

                    // Main, Backup and StandAlone machines use the raw service and never the
                    // forwarder, so the forwarder is dropped first on every pass.
                    var machineRankShouldBeForwarder = (m_machineRank == MachineRank.Main || m_machineRank == MachineRank.Backup || m_machineRank == MachineRank.StandAlone); // Auto-machines that haven't received a checkback yet default to this configuration

                    // The forwarder does not publish MeterData anywhere and only the raw published gets meter data of any kind,
                    // and then only if we're Auto or Raw Only
                    if (machineRankShouldBeForwarder)
                    {
                        if (m_meterDataForwarderServiceClient.ConnectionStarted)
                        {
                            m_meterDataForwarderServiceClient.DisconnectFromService();
                        }

                        // Connectivity modes other than the three tested below leave the raw
                        // connection in whatever state it already has.
                        var connectivityMode = Singleton<ConnectivityModeListener>.Instance.ConnectivityMode;
                        // Only the main surface connects to the raw service. A remote or internal
                        // surface disconnects from it.
                        if (connectivityMode == ConnectivityMode.MainSurface)
                        {
                            if (!m_rawMeterDataServiceClient.ConnectionStarted)
                            {
                                sTrace.TraceEvent(TraceEventType.Information, 0, String.Format("Attempting to connect to RawMeterDataService due to: ConnectivityMode {0}, MachineRank {1}", connectivityMode, m_machineRank));
                                m_rawMeterDataServiceClient.ConnectToServiceIfNotConnected();
                            }
                        }
                        else if (connectivityMode == ConnectivityMode.RemoteSurface || connectivityMode == ConnectivityMode.Internal)
                        {
                            if (m_rawMeterDataServiceClient.ConnectionStarted)
                            {
                                sTrace.TraceEvent(TraceEventType.Information, 0, String.Format("Disconnecting from RawMeterDataService due to: ConnectivityMode {0}, MachineRank {1}", connectivityMode, m_machineRank));
                                m_rawMeterDataServiceClient.DisconnectFromService();
                            }
                        }
                    }
                    else if (m_machineRank == MachineRank.Member)
                    {
                        // Member machines use only the forwarder service, so the raw connection is
                        // dropped before the forwarder connection is started.
                        if (m_rawMeterDataServiceClient.ConnectionStarted)
                        {
                            sTrace.TraceEvent(TraceEventType.Information, 0, String.Format("Disconnecting from RawMeterDataService due to: MachineRank {0}", m_machineRank));
                            m_rawMeterDataServiceClient.DisconnectFromService();
                        }
                        if (!m_meterDataForwarderServiceClient.ConnectionStarted)
                        {
                            sTrace.TraceEvent(TraceEventType.Information, 0, String.Format("Attempting to connect to MeterDataForwarderService due to: MachineRank {0}", m_machineRank));
                            m_meterDataForwarderServiceClient.ConnectToServiceIfNotConnected();
                        }
                    }
                    else
                    {
                        // Any other rank, including Unknown, disconnects both clients.
                        if (m_meterDataForwarderServiceClient.ConnectionStarted)
                        {
                            sTrace.TraceEvent(TraceEventType.Information, 0, String.Format("Disconnecting from MeterDataForwarderService due to: MachineRank {0}", m_machineRank));
                            m_meterDataForwarderServiceClient.DisconnectFromService();
                        }
                        if (m_rawMeterDataServiceClient.ConnectionStarted)
                        {
                            sTrace.TraceEvent(TraceEventType.Information, 0, String.Format("Disconnecting from RawMeterDataService due to: MachineRank {0}", m_machineRank));
                            m_rawMeterDataServiceClient.DisconnectFromService();
                        }
                    }

                    // Fixed pass interval, so a change in connectivity mode takes effect up to
                    // three seconds later.
                    Thread.Sleep(3000);
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole loop rather than skipping one pass. The finally
                // block clears the flag so the StartConnectionLoop command can start it again.
                sTrace.TraceEvent(TraceEventType.Error, 0, String.Format("ServiceConnectionLoop: Encountered exception: {0}", e));
            }
            finally
            {
                m_loopAlive = false;
            }
        }

        /// <summary>
        /// Adds a "Service Clients" level with the Show and StartConnectionLoop commands to the
        /// shared command interpreter.
        /// </summary>
        private void RegisterCommands()
        {
            var serviceClientsCmd = new CmdLevel("Service Clients", "Meter data endpoint service client diagnostics");
            serviceClientsCmd.AddCmd(new Cmd("Show", "Show services", ListServices));
            serviceClientsCmd.AddCmd(new Cmd("StartConnectionLoop", "Attempts to start the services connection loop", StartServiceConnectionLoop));
            Singleton<Interp>.Instance.AddCmd(serviceClientsCmd);
        }

        /// <summary>
        /// Prints one row for each client with its runtime type name and the endpoint IP it
        /// reports.
        /// </summary>
        private void ListServices()
        {
            Console.WriteLine(
                eventTabulator.Tabulate(
                new[]
                {
                    (m_rawMeterDataServiceClient.GetType().ToString(), m_rawMeterDataServiceClient.GetServiceEndpointIp().ToString()),
                    (m_meterDataForwarderServiceClient.GetType().ToString(), m_meterDataForwarderServiceClient.GetServiceEndpointIp().ToString()),
                }, false));
        }
    }
}
