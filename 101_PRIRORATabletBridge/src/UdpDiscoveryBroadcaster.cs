/*
 * Advertises free tablet bridge servers over UDP multicast and tracks which servers are taken.
 * StartBroadcasting fills the shared available list with ten servers and starts a background
 * thread. About once a second, that thread sends a packet describing the first available server,
 * as long as the subclass allows connections. OnServerHasConnection moves a server to the active
 * list and StopServer moves it back, each recomputing the advertised state under the one shared
 * lock. An IP address change only sets a flag; the broadcast thread then rebinds its socket and
 * disconnects every server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using System.Reflection;

using System.Diagnostics;
using System.Globalization;
using System.Threading;

using System.Windows;

using PRIRORA.Severity;

using PRIRORA.Utils;
using PRIRORA.Utils.Prirora.Console.LargeFormat.SettingsViewer;

using PRIRORA.NetworkUtils;


namespace PRIRORA.TabletBridge
{
    public abstract class UdpDiscoveryBroadcaster
    {
        #region Members

        /// <summary>
        /// The numeric values go out in the packet's m_state field, so receivers see these numbers
        /// rather than the names.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private enum BridgeState
        {
            EBS_NotReady = 0,
            EBS_Ready = 1,
            EBS_Busy = 2,
            EBS_Full = 3,
            EBS_NotAccepting = 4
        }

        /// <summary>
        /// The broadcast loop checks this at the top of each pass, so a stop takes effect within
        /// about one sleep interval.
        /// </summary>
        private static bool s_shouldExit;

        /// <summary>
        /// Set by OnIpAddressChange and cleared by the broadcast thread once it has rebound the
        /// socket and disconnected the servers.
        /// </summary>
        private static bool s_ipChanged;
        /// <summary>
        /// Servers waiting for a tablet; the first one in the list is the one advertised.
        /// </summary>
        private static List<AsyncServerSocket> s_availableServers;
        /// <summary>
        /// OnServerHasConnection and StopServer move a server between the two lists rather than
        /// copying it.
        /// </summary>
        private static List<AsyncServerSocket> s_activeServers;
        private static readonly object s_serverInstanceLock = new object();

        private const int MaximumNumberOfConnections = 10;
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("TabletBridge.UdpDiscoveryBroadcaster",
                                    SourceLevels.Information);

        private static BridgeState s_bridgeState = BridgeState.EBS_NotReady;

        #endregion

        #region CTOR/DTOR

        /// <summary>
        /// Replaces both shared lists, so constructing another instance drops the servers tracked
        /// so far. The en-GB culture is set only on the constructing thread.
        /// </summary>
        protected UdpDiscoveryBroadcaster()
        {
            s_availableServers = new List<AsyncServerSocket>();
            s_activeServers = new List<AsyncServerSocket>();
            
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "UdpDiscoveryBroadcaster Started.");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");            
        }

        #endregion

        protected abstract AsyncServerSocket CreateNewAsyncServerInstance();

        private void StartBroadcastingInternal()
        {
            string ip;

            Singleton<HostNetworkInfo>.Instance.GetHostReadyOrRegisterWithIpAddress(
                HostProviderHasBeenInitialised,
                OnIpAddressChange,
                out ip);

            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 0));
            IPAddress multicastAddress = IPAddress.Parse(@"234.0.0.117");
            IPEndPoint remoteEndpoint = new IPEndPoint(multicastAddress, 8888);
            client.MulticastLoopback = true;
            client.JoinMulticastGroup(multicastAddress);

            // The (int) unboxing needs GetValue() to return a boxed int. The second cast then
            // reinterprets it as uint, so -1 would become 4294967295.
            uint modelId = (uint)(int)Utils.Prirora.Console.LargeFormat.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            string machineName = ProcessUtil.MachineName;
            
            while (!s_shouldExit)
            {
                try
                {
                    lock (s_serverInstanceLock)
                    {
                        #region IP Change

                        // The whole pass runs under the server lock, so the lists and the
                        // IP-change flag cannot change mid-pass.
                        if (s_ipChanged)
                        {
                            // Closes the old socket and binds a new one to the address now
                            // reported, then rejoins the multicast group.
                            ip = Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress();
                            client.Close();
                            client = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 0))
                                     {MulticastLoopback = true};
                            client.JoinMulticastGroup(multicastAddress);

                            s_trace.TraceEvent(TraceEventType.Information, 0, "IP Address changed");

                            AsyncServerSocket[] copiedServers;
                            // This thread already holds this lock, and C# locks are re-entrant, so
                            // it does not block.
                            lock (s_serverInstanceLock)
                            {
                                // Disconnects from a snapshot array, so the lists themselves are
                                // not enumerated while each server is disconnected.
                                copiedServers = new AsyncServerSocket[s_availableServers.Count + s_activeServers.Count];
                                s_availableServers.CopyTo(copiedServers);
                                s_activeServers.CopyTo(copiedServers, s_availableServers.Count);
                            }

                            foreach (AsyncServerSocket server in copiedServers)
                            {
                                server.Disconnect(TraceEventType.Information,
                                    "IP changed - disconnecting all servers");
                            }
                            s_ipChanged = false;
                        }

                        #endregion  // IP Change

                        #region Broadcast

                        // Sends only when a first free server exists, reports ready, and the
                        // subclass allows connections; otherwise the pass just sleeps.
                        if (s_availableServers.Count > 0
                            && s_availableServers.First() != null
                            && s_availableServers.First().IsReady()
                            && this.AllowingConnections())
                        {
                            // Every field except modelId and machineName comes from the first
                            // available server or the shared state, so a server moved to the front
                            // by StopServer is the next one advertised.
                            ProtobufWrapperUdpBroadcastDetails details = new ProtobufWrapperUdpBroadcastDetails();

                            ushort appMajorVersion, appMinorVersion;
                            s_availableServers.First().GetApplicationVersionNumber(out appMajorVersion, out appMinorVersion);
                            details.m_appVersionMajor = appMajorVersion;
                            details.m_appVersionMinor = appMinorVersion;
                            details.m_modelId = modelId;
                            details.m_appId = s_availableServers.First().GetBridgeName();
                            details.m_ipAddress = s_availableServers.First().GetTcpAddress();
                            details.m_machineName = machineName;
                            details.m_port = (uint) s_availableServers.First().GetPort();
                            details.m_state = (uint) s_bridgeState;

                            byte[] xmlPacket = s_availableServers.First().CreateDiscoveryPacket(details);

                            try
                            {
                                // A send failure is logged and the loop carries on, trying again
                                // on the next pass.
                                client.Send(xmlPacket, xmlPacket.Length, remoteEndpoint);
                            }
                            catch (SocketException e)
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, "UdpDiscoveryBroadcaster encountered a Socket Exception - {0}", e);
                            }
                        }

                        #endregion Broadcast
                    }
                    // Sleeps outside the lock so other threads can move servers between passes.
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UdpDiscoveryBroadcaster encountered an error {0}", e);

                }
            }
            client.Close();
        }

        private void OnIpAddressChange(object sender, IpAddressChangeEventArgs e)
        {
            lock (s_serverInstanceLock)
            {
                // Only flags the change; the broadcast thread does the rebinding on its next pass.
                s_ipChanged = true;
            }
        }

        public void StopBroadcasting()
        {
            // Does not stop or remove the servers; the broadcast thread sees s_shouldExit on its
            // next pass and closes its socket.
            s_bridgeState = BridgeState.EBS_NotReady;
            s_shouldExit = true;
        }

        public void StartBroadcasting()
        {
            s_bridgeState = BridgeState.EBS_Ready;
            s_shouldExit = false;
            
            lock (s_serverInstanceLock)
            {
                // Each call adds ten more servers to the available list and starts their threads,
                // so two calls on the same instance leave twenty.
                for (int i = 0; i < MaximumNumberOfConnections; ++i)
                {
                    AsyncServerSocket asyncServer = CreateNewAsyncServerInstance();
                    s_availableServers.Add(asyncServer);
                    asyncServer.StartAsyncServerThread();
                }
            }
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "UDPBroadcaster Created view models etc");

            UpdatePermittedConnections();
            // A background thread, so it does not keep the process alive on exit.
            Thread thread = new Thread(StartBroadcastingInternal) { IsBackground = true, Name = @"Tablet Bridge Broadcaster Thread", Priority = ThreadPriority.Normal };
            thread.Start();
            ThreadManager.Add(thread);
        }

        public static void OnServerHasConnection(AsyncServerSocket serv)
        {
            lock (s_serverInstanceLock)
            {
                // A server that is not in the available list, whether already active or unknown,
                // is logged and left where it is.
                if (s_availableServers.Remove(serv))
                {
                    s_activeServers.Add(serv);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to add a new connection for a server");
                }
                // Example: with ten servers, the tenth connection empties the available list and
                // the state becomes EBS_Full; one StopServer makes it EBS_Ready again.
                UpdatePermittedConnections();
            }            
        }

        public static void StopServer(AsyncServerSocket toStop)
        {
            if (toStop == null)
            {
                return;
            }

            lock (s_serverInstanceLock)
            {
                // Matches by InstanceIdentifier rather than by reference. It inserts at index 0,
                // so the freed server is advertised next. A server that is not active changes
                // nothing but the recomputed state.
                int index = s_activeServers.FindIndex(x => x.InstanceIdentifier == toStop.InstanceIdentifier);

                if (index != -1)
                {
                    s_availableServers.InsertRange(0, s_activeServers.GetRange(index, 1));
                    s_activeServers.RemoveRange(index, 1);
                }
                UpdatePermittedConnections();
            }            
        }

        public abstract bool AllowingConnections();

        public static bool AcceptingConnections()
        {
            return (s_availableServers.Count) > 0;
        }

        private static void UpdatePermittedConnections()
        {
            // EBS_Full whenever no server is free, otherwise EBS_Ready. This also overwrites the
            // EBS_NotReady set by StopBroadcasting if a server connects or stops afterwards.
            s_bridgeState = s_availableServers.Count > 0 ? BridgeState.EBS_Ready : BridgeState.EBS_Full;
        }

        public static void GenerateProtobufFile()
        {
            ProtobufWrapperFactory.GenerateProtoFiles();
        }

        /// <summary>
        /// The broadcast line is printed only when a server is free.
        /// </summary>
        public static void PrintBridgeDiagnostics()
        {
            lock (s_serverInstanceLock)
            {
                Console.WriteLine("There are currently {0} Live Tablet Bridges", s_availableServers.Count + s_activeServers.Count);
                Console.WriteLine("Of which {0} {1} connected to a tablet", s_activeServers.Count, s_activeServers.Count == 1 ? "is" : "are");
                Console.WriteLine("The remaining {0} {1} available for connection", s_availableServers.Count, s_availableServers.Count == 1 ? "is" : "are");

                if (s_availableServers.Count > 0)
                {
                    ushort appMajorVersion, appMinorVersion;
                    s_availableServers.First().GetApplicationVersionNumber(out appMajorVersion, out appMinorVersion);

                    // Example: version 2.10 on port 5000 prints as
                    // machine:address:5000|0x0002000A|EBS_Ready, since each version part is four
                    // hex digits and the state prints by name.
                    string dataString = ProcessUtil.MachineName + ":" + s_availableServers.First().GetTcpAddress() + @":" + s_availableServers.First().GetPort() + @"|0x" + appMajorVersion.ToString("X4") + appMinorVersion.ToString("X4") + @"|" + s_bridgeState;
                    Console.WriteLine("The UDP is currently broadcasting - {0}", dataString);
                }

                Console.WriteLine("~~~");
                // Active bridges are listed before available ones; {0:00} pads the identifier to
                // two digits, so 7 prints as 07.
                foreach (AsyncServerSocket activeSocket in s_activeServers)
                {
                    Console.WriteLine("Bridge {0:00}  - {1} - is CONNECTED", activeSocket.InstanceIdentifier, activeSocket.GetTcpAddress() + @":" + activeSocket.GetPort());
                }
                
                foreach (AsyncServerSocket availableSocket in s_availableServers)
                {
                    Console.WriteLine("Bridge {0:00}  - {1} - is AVAILABLE", availableSocket.InstanceIdentifier, availableSocket.GetTcpAddress() + @":" + availableSocket.GetPort());
                }


                Console.WriteLine("~~~");
            }

        }

        public static void ShowBridgeRegistrations(int index)
        {
            AsyncServerSocket serv = null;

            lock (s_serverInstanceLock)
            {
                // Searches active servers first, then available ones. Printing happens after the
                // lock is released, and an unknown index prints nothing.
                foreach (AsyncServerSocket assync in s_activeServers)
                {
                    if (assync.InstanceIdentifier == index)
                    {
                        serv = assync;
                        break;
                    }
                }

                if (serv == null)
                {
                    foreach (AsyncServerSocket assync in s_availableServers)
                    {
                        if (assync.InstanceIdentifier == index)
                        {
                            serv = assync;
                            break;
                        }
                    }
                }
            }

            if (serv != null)
            {
                serv.PrintViewModelRegistrations();
                serv.PrintViewModelUdpUdators();
            }
        }

        private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs e)
        {
            string ipAddress;
            // Registers for address changes now that the host provider is ready. If that fails, no
            // change is raised and the loop keeps the address it bound at start.
            if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(
                        this.OnIpAddressChange,
                        out ipAddress))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "HostProviderHasBeenInitialised: registration failed.");
                return;
            }

            // Raising a change here makes the broadcast thread rebind to the current address and
            // disconnect the servers on its next pass.
            this.OnIpAddressChange(sender, e);
        }
    }
}
