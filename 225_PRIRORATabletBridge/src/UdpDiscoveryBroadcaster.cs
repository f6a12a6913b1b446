/*
 * Runs a background loop that multicasts, about once a second, a discovery packet describing the
 * first idle bridge server, so that tablets can find a TCP endpoint to connect to.
 * StartBroadcasting creates the servers through the subclass factory, queues them as listening and
 * starts the loop thread. OnServerHasConnection and StopServer then move servers between the
 * listening and connected lists, and the advertised state is recomputed after each move. All of
 * this state is static and guarded by one lock, which is shared by the broadcast thread, the
 * IP-change handlers and the console diagnostics. When the host IP changes, the loop rebinds its
 * UDP socket and disconnects every live server.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System.Collections.Generic;
using System.Globalization;

namespace PRIRORA.TabletBridge
{
    /// <summary>
    /// Subclasses supply each server instance and decide, on every tick, whether a packet may be
    /// sent.
    /// </summary>
    public abstract class UdpDiscoveryBroadcaster
    {
        static bool m_exitThread;
        /// <summary>
        /// Set under the lock by DoProcessEvents and cleared by the broadcast loop once rebinding
        /// and disconnecting have finished.
        /// </summary>
        static bool m_newIpAddress;
        /// <summary>
        /// Servers waiting for a tablet. Only the first entry is ever advertised, so its position
        /// decides which server the next tablet reaches.
        /// </summary>
        static List<AsyncServerSocket> m_serversListening;
        static List<AsyncServerSocket> m_serversConnected;
        /// <summary>
        /// Number of servers each StartBroadcasting call creates and starts.
        /// </summary>
        const int NUM_BRIDGES_PER_PC = 10;

        protected abstract AsyncServerSocket CreateNewAsyncServerInstance();

        /// <summary>
        /// Checked only after the first listening server reports ready. Returning false skips that
        /// tick's packet but keeps the loop running.
        /// </summary>
        public abstract bool AllowingConnections();

        protected UdpDiscoveryBroadcaster()
        {
            // These lists are static, so constructing an instance replaces the lists seen by every
            // static method.
            m_serversListening = new List<AsyncServerSocket>();
            m_serversConnected = new List<AsyncServerSocket>();
            m_log.TraceEvent(TraceEventType.Information, 0, "UdpDiscoveryBroadcaster Started.");
            // CurrentCulture is per thread, so this affects only the constructing thread, not the
            // broadcast thread started later.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
        }

        static readonly object m_replicaLockInstance = new object();
        static readonly SeverityTraceSource m_log = new SeverityTraceSource("TabletBridge.UdpDiscoveryBroadcaster");

        /// <summary>
        /// Sent as a uint in every packet. Only Stopped, Running and Full are assigned in this
        /// class.
        /// </summary>
        static DiscoveryState m_state = DiscoveryState.Stopped;

        void BroadcastCode()
        {
            string ipAddress;
            // Registers DoProcessEvents for IP changes. If registration fails,
            // UpdateBroadcasterUsingMainIp is subscribed so registration is retried once the host
            // provider is initialised.
            if (!UtilsLib.Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(DoProcessEvents, out ipAddress)) 
            {
                m_log.TraceEvent(TraceEventType.Information, 0, "HostNetwork registration failed. Add event handler to HostProviderInitialised");
                UtilsLib.Singleton<HostNetworkInfo>.Instance.HostProviderInitialised += UpdateBroadcasterUsingMainIp;
            }

            // Creates the UDP client in CLIENT mode

            UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(ipAddress), 0));
            // Multicast group and port that every discovery packet is sent to. Loopback lets
            // listeners on this same host receive the packets too.
            IPAddress addr = IPAddress.Parse("234.0.0.117");
            IPEndPoint multicast = new IPEndPoint(addr, 8888); //Multicast data is sent using 8888 port
            udpClient.MulticastLoopback = true;
            udpClient.JoinMulticastGroup(addr);

            // Read once before the loop, so model and machine name stay fixed for the life of this
            // thread.
            uint modelIdentifier = (uint)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            string machineName = ProcessUtil.MachineName;

            // The exit flag is tested once per iteration, so StopBroadcasting takes effect after
            // at most about one sleep.
            while (!m_exitThread)
            {
                try
                {
                    lock (m_replicaLockInstance)
                    {
                        if (m_newIpAddress)  // new ip address so clients can connect with it
                        {
                            ipAddress = UtilsLib.Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress();
                            udpClient.Close();
                            // Port 0 lets the OS pick an ephemeral source port on the new address,
                            // and the group is joined again on the fresh socket.
                            udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(ipAddress), 0)) { MulticastLoopback = true };
                            udpClient.JoinMulticastGroup(addr);
                            m_log.TraceEvent(TraceEventType.Warning, 0, "IP Address changed");

                            AsyncServerSocket[] servLiveInstances;
                            lock (m_replicaLockInstance)
                            {
                                // Copy of both lists, listening first and then connected. For
                                // example, 3 listening and 7 connected give an array of 10, with
                                // the connected servers at indices 3 to 9.
                                servLiveInstances = new AsyncServerSocket[m_serversListening.Count + m_serversConnected.Count];
                                m_serversListening.CopyTo(servLiveInstances);
                                m_serversConnected.CopyTo(servLiveInstances, m_serversListening.Count);
                            }

                            foreach (var servInst in servLiveInstances)
                            {
                                servInst.Disconnect(
                                    new Exception(string.Format("Disconnecting bridge instance {0}", servInst.InstanceIdentifier))); ;
                            }
                            // Cleared only after every Disconnect call returns. If one throws, the
                            // outer catch logs it and the flag stays set, so the rebind is
                            // repeated on the next iteration.
                            m_newIpAddress = false;
                        }

                        // Nothing is sent when no server is listening, so a full bridge goes
                        // silent on the network instead of advertising Full.
                        if (m_serversListening.Count > 0)
                        {
                            if (m_serversListening.First() != null)
                            {
                                if (m_serversListening.First().IsReady())
                                {
                                    if (AllowingConnections())
                                    {
                                        ProtobufWrapperUdpBroadcastDetails wrapper = new ProtobufWrapperUdpBroadcastDetails();
                                        ushort vMajor, vMinor;
                                        m_serversListening.First().GetApplicationVersionNumber(out vMajor, out vMinor);
                                        wrapper.m_appVersionMajor = vMajor;
                                        wrapper.m_appVersionMinor = vMinor;
                                        wrapper.m_modelId = modelIdentifier;
                                        wrapper.m_appId = m_serversListening.First().GetBridgeName();
                                        wrapper.m_ipAddress = m_serversListening.First().GetTcpAddress();
                                        wrapper.m_machineName = machineName;
                                        wrapper.m_port = (uint)m_serversListening.First().GetPort();
                                        // For example, Running is sent as 1.
                                        wrapper.m_state = (uint)m_state;

                                        byte[] data = m_serversListening.First().CreateDiscoveryPacket(wrapper);

                                        // A failed send is only logged, and the next tick tries
                                        // again with the same socket.
                                        try
                                        {
                                            udpClient.Send(data, data.Length, multicast);
                                        }
                                        catch (SocketException e)
                                        {
                                            m_log.TraceEvent(TraceEventType.Error, 0,
                                                "UdpDiscoveryBroadcaster encountered a Socket Exception - {0}", e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Sleeps outside the lock, so connection events and diagnostics can take it
                    // between ticks.
                    Thread.Sleep(1000); // - 1Hz
                }
                catch (Exception e)
                {
                    m_log.TraceEvent(TraceEventType.Error, 0, "UdpDiscoveryBroadcaster encountered an error {0}", e);
                }
            }
            // Closes whichever socket is current, including one created by a rebind.
            udpClient.Close();
        }

        /// <summary>
        /// Request main ip address change
        /// </summary>
        void DoProcessEvents(object sender, IpAddressChangeEventArgs e)
        {
            // Only sets the flag. The actual rebind happens on the broadcast thread at its next
            // iteration.
            lock (m_replicaLockInstance)
            {
                m_newIpAddress = true;
            }
        }

        /// <summary>
        /// Ends the loop but leaves every server running and both lists unchanged.
        /// </summary>
        public void StopBroadcasting()
        {
            m_state = DiscoveryState.Stopped;
            m_exitThread = true;
        }

        public void StartBroadcasting()
        {
            // Each call adds another NUM_BRIDGES_PER_PC servers and starts another broadcast
            // thread.
            m_state = DiscoveryState.Running;
            m_exitThread = false;
            lock (m_replicaLockInstance)
            {
                for (int i = 0; i < NUM_BRIDGES_PER_PC; i++)
                {
                    AsyncServerSocket newClient = CreateNewAsyncServerInstance();
                    m_serversListening.Add(newClient);

                    newClient.StartAsyncServerThread();
                }
            }

            m_log.TraceEvent(TraceEventType.Information, 0, "UDPBroadcaster Created view models etc");

            // With ten servers just queued this normally yields Running.
            UpdateDiscoveryState();

            Thread broadcastThread = new Thread(BroadcastCode)
            {
                IsBackground = true,
                Name = "Tablet Bridge Broadcaster Thread",
                Priority = ThreadPriority.Normal
            };
            broadcastThread.Start();
            ThreadManager.Add(broadcastThread);
        }

        /// <summary>
        /// Moves the server from listening to connected. When the tenth server connects, the
        /// listening list empties and the state becomes Full.
        /// </summary>
        public static void OnServerHasConnection(AsyncServerSocket serv)
        {
            lock (m_replicaLockInstance)
            {
                if (m_serversListening.Remove(serv))
                {
                    m_serversConnected.Add(serv);
                }
                else
                {
                    // Reached when the server is not in the listening list. Neither list changes,
                    // but the state is still recomputed.
                    m_log.TraceEvent(TraceEventType.Error, 0, "Attempt to add a new connection for a server");
                }

                UpdateDiscoveryState();
            }
        }

        public static void StopServer(AsyncServerSocket toStop)
        {
            if (toStop == null) return;

            lock (m_replicaLockInstance)
            {
                // Matches by InstanceIdentifier rather than by reference. A server that is not
                // connected leaves both lists untouched.
                int pos = m_serversConnected
                    .FindIndex(a => a.InstanceIdentifier == toStop.InstanceIdentifier);

                if (pos != -1)
                {
                    // The freed server goes to the front of the listening list, so it becomes the
                    // next one advertised.
                    m_serversListening.InsertRange(0, m_serversConnected.GetRange(pos, 1));
                    m_serversConnected.RemoveRange(pos, 1);
                }

                UpdateDiscoveryState();
            }
        }

        public static bool AcceptingConnections()
        {
            // Reads the count without taking the lock.
            return m_serversListening.Count > 0;
        }

        static void UpdateDiscoveryState()
        {
            // Most callers hold the lock here. StartBroadcasting calls it after releasing the
            // lock.
            m_state = m_serversListening.Count > 0 ? DiscoveryState.Running : DiscoveryState.Full;
        }

        public static void GenerateProtobufFile()
        {
            ProtobufWrapperFactory.GenerateProtoFiles();
        }

        /// <summary>
        /// Reads both lists under the lock. The broadcast line is printed only when a bridge is listening.
        /// </summary>
        public static void PrintBridgeDiagnostics()
        {
            lock (m_replicaLockInstance)
            {
                Console.WriteLine("There are currently {0} Live Tablet Bridges",
                    m_serversListening.Count + m_serversConnected.Count);
                Console.WriteLine("Of which {0} {1} connected to a tablet", m_serversConnected.Count,
                    m_serversConnected.Count == 1 ? "is" : "are");
                Console.WriteLine("The remaining {0} {1} available for connection", m_serversListening.Count,
                    m_serversListening.Count == 1 ? "is" : "are");


                if (m_serversListening.Count > 0)
                {
                    ushort vMajor, vMinor;
                    m_serversListening.First().GetApplicationVersionNumber(out vMajor, out vMinor);

                    // The version is printed as two four-digit hex fields. For example, major 1
                    // and minor 2 give 0x00010002.
                    string udpbroadcastmsg = ProcessUtil.MachineName + ":" +
                                             m_serversListening.First().GetTcpAddress() + ":" +
                                             m_serversListening.First().GetPort()
                                             + "|0x" + vMajor.ToString("X4") + vMinor.ToString("X4") +
                                             "|" + m_state.ToString();
                    Console.WriteLine("The UDP is currently broadcasting - {0}", udpbroadcastmsg);
                }

                Console.WriteLine("~~~");
                foreach (var servInst in m_serversConnected)
                {
                    // {0:00} pads the identifier to two digits, for example 7 becomes 07.
                    // Connected bridges are listed before available ones.
                    Console.WriteLine("Bridge {0:00}  - {1} - is CONNECTED", servInst.InstanceIdentifier, servInst.GetTcpAddress() + ":" + servInst.GetPort());
                }

                foreach (var servInst in m_serversListening)
                {
                    Console.WriteLine("Bridge {0:00}  - {1} - is AVAILABLE", servInst.InstanceIdentifier, servInst.GetTcpAddress() + ":" + servInst.GetPort());
                }

                Console.WriteLine("~~~");
            }
        }

        /// <summary>
        /// Print all registered view models for the given bridge
        /// </summary>
        public static void ShowBridgeRegistrations(int index)
        {
            AsyncServerSocket bridge = null;
            lock (m_replicaLockInstance)
            {
                // Connected servers are searched first, then listening ones. The first identifier
                // match wins, and nothing is printed when none matches.
                foreach (var servInst in m_serversConnected)
                {
                    if(servInst.InstanceIdentifier == index)
                    {
                        bridge = servInst;
                        break;
                    }
                }

                if (bridge == null)
                {
                    foreach (var servInst in m_serversListening)
                    {
                        if(servInst.InstanceIdentifier == index)
                        {
                            bridge = servInst;
                            break;
                        }
                    }
                }
            }

            // Printing happens after the lock is released, so a slow print does not block the
            // broadcast loop.
            if (bridge != null)
            {
                bridge.PrintViewModelRegistrations();
                bridge.PrintViewModelUdpUdators();
            }
        }

        /// <summary>
        /// Subscribed when the first registration fails. On a later success it triggers the same
        /// rebind path as an IP change.
        /// </summary>
        void UpdateBroadcasterUsingMainIp(object sender, IpAddressChangeEventArgs e)
        {
            string ipAddress;
            if (!UtilsLib.Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(DoProcessEvents, out ipAddress))
            {
                m_log.TraceEvent(TraceEventType.Information, 0, "HostProviderHasBeenInitialised: registration failed.");
            }
            else
            {
                DoProcessEvents(sender, e);
            }
        }

        enum DiscoveryState
        {
            Stopped = 0,
            Running = 1,
            Paused = 2,
            Full = 3,
            Error = 4,
        }
    }
}
