/*
 * Keeps a process-wide list of ManagedService objects and restarts them when the host IP address
 * changes, when a fixed port number for one of them changes, or when a terminal command asks.
 * Services join through AddService. Every bulk operation iterates a locked snapshot from
 * GetServiceList and goes through RestartService, which logs and swallows failures so one bad
 * service does not stop the rest. The constructor ties IP-change and port-change events to these
 * restarts and adds a Network/Services command level. SetNetworkComponentType must be called
 * before port-change events can match, because those events are filtered by that name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.ServiceModel;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.NetworkServiceManagerLib
{
    /// <summary>
    ///   Manager of the services hosted in this network component.
    /// </summary>
    public class NetworkServiceManager
    {
        /// <summary>
        /// Lazy with no factory builds the instance through the public parameterless constructor on
        /// the first read of Instance, so the event subscriptions and terminal commands are set up
        /// at that moment.
        /// </summary>
        private static readonly Lazy<NetworkServiceManager> s_lazy = new Lazy<NetworkServiceManager>();
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkServiceManager", SourceLevels.Information);

        /// <summary>
        /// Write-once values: only the Set methods below assign them, and only while they are still
        /// null.
        /// </summary>
        private string m_networkComponentShortName;
        private string m_networkComponentType;
        public event EventHandler<EventArgs> ServiceStateChanged;

        public const int AutomaticPort = 0;

        /// <summary>
        /// Non-null while a smash thread is running or stopping; ServiceSmashCmd uses it to choose
        /// between starting and stopping, and SmashThread clears it on exit.
        /// </summary>
        private Thread m_smashThread;
        /// <summary>
        /// Loop condition for SmashThread; clearing it stops the thread after its current sleep.
        /// </summary>
        private bool m_runSmashThread;

        /// <summary>
        ///   All the services we're hosting.
        /// </summary>
        private readonly List<ManagedService> m_services = new List<ManagedService>();

        public NetworkServiceManager()
        {
            // Get the IP address - useful for coordination and for the clients to know what to look for during discovery.
            // We also want to register to hear about IP address changes.

            // However, if there is a problem, we don't fail but continue with the options we have (e.g. load and create all the services, even if we
            // can't access them).

            Singleton<HostNetworkInfo>.Instance.HostProviderInitialised += HostProviderHasBeenInitialised;

            // The initialisation handler is subscribed before this attempt so that, if
            // registration fails, a later host provider initialisation retries it; on success the
            // retry is not needed and is unsubscribed.
            if (Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged, out var ipAddress))
            {
                Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "HostNetwork registration failed.");
            }
            // Logged whether or not registration succeeded, with whatever value the call left in
            // ipAddress.
            s_trace.TraceEvent(TraceEventType.Information, 0, "Starting with IP address \"{0}\"", ipAddress);

            Singleton<FixedServicesManager>.Instance.PortNumbersChanged += PortNumberForSomeServiceChanged;


            AddTerminalCommands();
        }

        //===============================================================================================
        /// <summary>
        ///   Restart every hosted tcp/ip service of this component whose port number has changed.
        /// </summary>
        private void PortNumberForSomeServiceChanged(object sender,
            FixedServicesManager.PortNumbersChangedEventArgs serviceInfo)
        {
            // If the component type was never set, this only matches an event whose name is also
            // null.
            if (serviceInfo.NetworkComponentTypeName == m_networkComponentType)
            {
                // Only services whose type name equals the event's service name exactly and that
                // report a TCP/IP endpoint are restarted; all others keep running.
                foreach (var service in GetServiceList())
                {
                    // We only care if this service type matches and it uses tcp/ip.
                    if ((service.ServiceTypeName == serviceInfo.ServiceName) && service.ProvidesTcpIpEndpoint())
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Restarting service " + serviceInfo.ServiceName + " due to port number change.");

                        RestartService(service);
                    }
                }
            }
        }

        public string NetworkComponentShortName => m_networkComponentShortName;

        public string NetworkComponentName => m_networkComponentType;

        public void SetComponentShortName(string networkComponentShortName)
        {
            // A second call logs an error and keeps the first value; passing null leaves the field
            // unset, so a later call can still set it.
            if (m_networkComponentShortName == null)
            {
                m_networkComponentShortName = networkComponentShortName;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetComponentShortName: Is already set.");
            }
        }

        /// <summary>
        /// Same write-once rule as SetComponentShortName; this value also filters port-change
        /// events and heads the Show output.
        /// </summary>
        public void SetNetworkComponentType(string networkComponentType)
        {
            if (m_networkComponentType == null)
            {
                m_networkComponentType = networkComponentType;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetNetworkComponentType: Is already set.");
            }
        }

        private void RestartAllServices()
        {
            foreach (var service in GetServiceList())
            {
                RestartService(service);
            }
        }

        /// <summary>
        /// Restarts only services whose ProvidesTcpIpEndpoint returns true; used both for IP
        /// address changes and for the RestartAllTcp command.
        /// </summary>
        private void RestartAllServicesWithTcpNet()
        {
            foreach (var service in GetServiceList())
            {
                if (service.ProvidesTcpIpEndpoint())
                {
                    RestartService(service);
                }
            }
        } // RestartAllServicesWithTcpNet


        private void RestartService(ManagedService managedService)
        {
            // Exceptions are caught per service so that the loops calling this keep restarting the
            // remaining services.
            try
            {
                managedService.RestartService();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "RestartService: Exception restarting service {0} {1}",
                                   managedService.ServiceTypeName, ex);
            }
        } // RestartService

        /// <summary>
        /// Runs on IP-change callbacks and once from HostProviderHasBeenInitialised; any exception
        /// is logged rather than thrown back into the raising event.
        /// </summary>
        private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                                   "OnIpAddressChange: restarting services as IP address changed from {0} to {1}",
                                   e.OldIpAddress, e.NewIpAddress);
                RestartAllServicesWithTcpNet();
            }
            catch (Exception x)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnIpAddressChanged: Got exception {0}", x);
            }
        } // OnIpAddressChanged

        //===============================================================================================

        public static NetworkServiceManager Instance => s_lazy.Value;

        /// <summary>
        /// Adding the same service twice lists it twice and subscribes twice, so it is restarted
        /// twice per bulk restart and raises ServiceStateChanged twice per change.
        /// </summary>
        public void AddService(ManagedService service)
        {
            lock (m_services)
            {
                m_services.Add(service);
            }

            service.StateChanged += OnServiceStateChanged;
        }

        private void OnServiceStateChanged(object sender, EventArgs e)
        {
            // Re-raises with the manager as sender, so listeners learn that some service changed
            // but not which one.
            this.ServiceStateChanged?.Invoke(this, new EventArgs());
        }

        public List<ManagedService> GetServiceList()
        {
            lock (m_services)
            {
                // Returns a copy so callers can iterate and restart services without holding the
                // lock, and an AddService during iteration cannot invalidate their enumerator.
                return new List<ManagedService>(m_services);
            }
        }

        private void AddTerminalCommands()
        {
            // Reuses an existing Network level if one is already registered, and hangs a Services
            // sub-level with five commands below it.
            CmdLevel networkLevel = Singleton<Interp>.Instance.FindOrAddLevel("Network", "Network commands.");

            CmdLevel servicesLevel = new CmdLevel("Services", "Network Service Manager - see what services we're hosting.");

            servicesLevel.AddCmd(new Cmd("Show",
                                        "Show information on all the services we're hosting.",
                                        this.ShowCmd));

            servicesLevel.AddCmd(new Cmd("RestartAll",
                                        "Restart all hosted services.",
                                        this.RestartAllCmd));

            servicesLevel.AddCmd(new Cmd("RestartAllTcp",
                                        "Restart all hosted services.",
                                        this.RestartAllTcpCmd));

            servicesLevel.AddCmd(new Cmd("Restart",
                                        "<service name> Restart the selected service(s)",
                                        this.RestartCmd,
                                        new MandatoryArgument("servicename", "Service name or part of name")));

            servicesLevel.AddCmd(new Cmd("ServiceSmash",
                                        "Start/Stop a thread which constantly restarts all services",
                                        this.ServiceSmashCmd));

            networkLevel.AddCmd(servicesLevel);
        }

        //===============================================================================================
        // We get called when the user selects this command.
        private void ServiceSmashCmd(UserArgumentValues args)
        {
            // Starting or stopping?
            if (m_smashThread != null)
            {
                Console.WriteLine("Stopping smash thread...");
                // Only clears the flag; the thread exits after its current sleep, up to about 30
                // seconds later, and only then resets m_smashThread, so a second call before that
                // clears the flag again instead of starting another thread.
                m_runSmashThread = false;
            }
            else
            {
                Console.WriteLine("Starting smash thread...");
                m_smashThread = new Thread(this.SmashThread);
                ThreadManager.Add(m_smashThread);
                // The flag is set before Start so the loop condition is already true when the new
                // thread first checks it.
                m_runSmashThread = true;
                m_smashThread.Start();
            }
        } // ServiceSmashCmd

        private void SmashThread()
        {
            ThreadManager.Add((string)null);

            Random rand = new Random(Environment.TickCount);
            // Stops on either application shutdown or the flag being cleared by ServiceSmashCmd.
            while ((!LifetimeManagement.ApplicationHasBegunShuttingDown) && m_runSmashThread)
            {
                Console.WriteLine("Smash thread restarting all services.....");

                RestartAllServices();

                Console.WriteLine("Smash thread has restarted all services....");

                // Waits a random 1000 to 29999 milliseconds between rounds, since the upper bound
                // of Next is exclusive.
                Thread.Sleep(rand.Next(1000, 30000));
            }
            Console.WriteLine("Smash thread terminated...");
            // Clearing this lets the next ServiceSmash command start a new thread.
            m_smashThread = null;
        } // SmashThread

        // We get called when the user selects this command.
        private void RestartCmd(UserArgumentValues args)
        {
            // Get the name the user provided.
            args.GetValueForArgument("servicename", out string name);

            Console.WriteLine("Restarting all services whose name contains \"{0}\"", name);

            foreach (var service in GetServiceList())
            {
                // Case-sensitive substring match: for example "Foo" matches a type name such as
                // "X.IFooService", and an empty name matches every service.
                if (service.ServiceTypeName.Contains(name))
                {
                    RestartService(service);
                }
            }
        } // RestartCmd


        // We get called when the user selects this command.
        private void RestartAllCmd()
        {
            Console.WriteLine("Restarting all hosted services.");
            RestartAllServices();
        } // RestartAllCmd

        // We get called when the user selects this command.
        private void RestartAllTcpCmd()
        {
            Console.WriteLine("Restarting all hosted services with a TCP/IP endpoint.");
            RestartAllServicesWithTcpNet();
        } // RestartAllTcpCmd

        // We get called when the user selects this command.
        private void ShowCmd()
        {
            // An unset component type prints as empty parentheses.
            Console.WriteLine("Services hosted by this application (" + m_networkComponentType + "):");

            foreach (var service in GetServiceList())
            {
                service.Show("    ");
            }
        }

        /// <summary>
        /// Runs only while the constructor's registration has not yet succeeded. On success it
        /// unsubscribes itself and restarts the TCP/IP services as if the address had changed; if
        /// registration fails again, it stays subscribed for the next initialisation.
        /// </summary>
        private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs e)
        {
            if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged, out var ipAddress))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "HostProviderHasBeenInitialised: registration failed.");

                return;
            }

            Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;
            // Passes the initialisation event's arguments through, so their old and new addresses
            // appear in the restart log line.
            OnIpAddressChanged(sender, e);
        }
    }; // class NetworkServiceManager
} // namespace PRIRORA.NetworkServiceManagerLib
