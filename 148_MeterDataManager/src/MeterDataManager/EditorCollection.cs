/*
 * Listens for UDP datagrams on port 50001 on all interfaces and forwards each one to every
 * registered destination address. A background thread receives the datagrams and hands each to one
 * ReferenceManager per address. The public methods and the console commands add, remove, replace
 * or clear that address set. Every access to the set and to the packet counter that changes them
 * happens under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    internal class EditorCollection
    {
        /// <summary>
        /// Fixed listen port. If it cannot be bound, the constructor throws.
        /// </summary>
        public const int childHandler = 50001;
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataForwarder", SourceLevels.Error, true, false);
        private readonly IPEndPoint listenEndPoint = new IPEndPoint(IPAddress.Any, childHandler);
        private readonly UdpClient udpClient;
        /// <summary>
        /// Each Receive overwrites this with the sender's endpoint. Only the receive thread uses
        /// it.
        /// </summary>
        private IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// Counts the datagrams received. It is incremented under the lock, and in the default
        /// unchecked context it wraps to 0 after uint.MaxValue.
        /// </summary>
        private uint receivePacketIndex;
        /// <summary>
        /// Guards forwarders and receivePacketIndex across the receive thread, the command
        /// interpreter and outside callers.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keys are the address strings exactly as given, so the same address written two different
        /// ways gets two entries and two sets of sockets.
        /// </summary>
        private readonly Dictionary<string, ReferenceManager> forwarders = new Dictionary<string, ReferenceManager>();

        public EditorCollection()
        {
            // The socket is bound before the thread starts, so ReceiveLoop always reads from a
            // bound socket.
            udpClient = new UdpClient(listenEndPoint);
            RegisterCommands();
            // A background thread, so this loop does not keep the process alive when it exits.
            Thread thread = new Thread(ReceiveLoop)
                                {
                                    IsBackground = true,
                                    Name = "Meter Data Forwarder Receive Thread"
                                };
            thread.Start();
            ControlProviderPaneSite.DisconnectServer(thread);
        }

        /// <summary>
        /// Adds a destination unless its string is already present, so duplicates are ignored. An
        /// address that fails to parse throws from the ReferenceManager constructor, and that
        /// exception is traced here.
        /// </summary>
        public void AttachContext(string address)
        {
            lock (syncRoot)
            {
                try
                {
                    if (!forwarders.ContainsKey(address))
                    {
                        forwarders.Add(address, new ReferenceManager(address));
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot add address {0}, exception '{1}'",
                                                 address, ex);
                }
            }
        }

        /// <summary>
        /// Closes the address's sockets before removing its entry. An unknown address does nothing.
        /// </summary>
        public void CloseConfig(string address)
        {
            lock (syncRoot)
            {
                try
                {
                    if (forwarders.ContainsKey(address))
                    {
                        forwarders[address].AttachAssistant();
                        forwarders.Remove(address);
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                                 "Cannot remove address {0}, exception '{1}'", address, ex);
                }
            }
        }

        /// <summary>
        /// Closes and drops every destination under the lock.
        /// </summary>
        public void DisableNode()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "ClearAllForwardAddresses called");
            lock (syncRoot)
            {
                try
                {
                    CloseAndClearAll();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing addresses: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Replaces the whole destination list. A null list is ignored and leaves the current list
        /// untouched. AddForwarder throws on a duplicate or unparsable entry, which ends the loop.
        /// For example, with ["a", "b", "a", "c"], a and b are kept and c is never added.
        /// </summary>
        public void ChangeMethod(List<string> addresses)
        {
            if (addresses == null)
            {
                return;
            }
            trace.TraceEvent(TraceEventType.Information, 0,
                                         "SetNewForwardAddressList called with {0} addresses", addresses.Count);
            // The check skips the per-address loop when Information tracing is off.
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                foreach (string address in addresses)
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                                                 "SetNewForwardAddressList address={0}", address);
                }
            }
            //Immediate mutex lock is required for cross thread uses
            lock (syncRoot)
            {
                try
                {
                    CloseAndClearAll();
                    addresses.ForEach(AddForwarder);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                                 "Exception when adding new address list: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Closes all sockets, then empties the map. The caller must already hold syncRoot.
        /// </summary>
        private void CloseAndClearAll()
        {
            foreach (KeyValuePair<string, ReferenceManager> pair in forwarders)
            {
                pair.Value.AttachAssistant();
            }
            forwarders.Clear();
        }

        /// <summary>
        /// Runs forever on the background thread. Receive blocks until a datagram arrives.
        /// Forwarding happens under the lock so that the set cannot change mid-packet. Sends only
        /// queue asynchronous work, so the lock is held briefly. Any exception is traced and the
        /// loop continues with the next datagram.
        /// </summary>
        private void ReceiveLoop()
        {
            ControlProviderPaneSite.DisconnectServer();
            while (true)
            {
                try
                {
                    byte[] data = udpClient.Receive(ref remoteEndPoint);
                    lock (syncRoot)
                    {
                        receivePacketIndex++;
                        List<ReferenceManager> list = forwarders.Values.ToList<ReferenceManager>();
                        list.ForEach(forwarder => forwarder.RebuildStore(data));
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", ex);
                }
            }
        }

        #region Command Interpreter Private Methods
        /// <summary>
        /// Registers the FORWarder command group with the global interpreter. ADD and REM take an
        /// Address argument, and the other commands take none.
        /// </summary>
        private void RegisterCommands()
        {
            PRIRORA.CmdInterp.AddinType type1 = new PRIRORA.CmdInterp.AddinType("FORWarder", "Data forwarder diagnostics");
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("ADD", "Add IP address to send list",
                                                                new PRIRORA.CmdInterp.ComponentFactory(AddCommand), new PRIRORA.CmdInterp.MenuItemResolver("Address", "IPaddress")));
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("REM", "Remove IP address from send list",
                                                                new PRIRORA.CmdInterp.ComponentFactory(RemoveCommand), new PRIRORA.CmdInterp.MenuItemResolver("Address", "IPaddress")));
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("CLR", "Clear all IP addresses from list",
                                                                new PRIRORA.CmdInterp.MenuItemSite(ClearCommand)));
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("SHOW", "Show IP Address list",
                                                                new PRIRORA.CmdInterp.MenuItemSite(ShowCommand)));
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("SOCK", "Show IP Address list",
                                                                new PRIRORA.CmdInterp.MenuItemSite(SocketCommand)));
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("TEST", "Send some test packets",
                                                                new PRIRORA.CmdInterp.MenuItemSite(TestCommand)));
            type1.ToggleConnection(new PRIRORA.CmdInterp.Symbol("RECIDX", "Show the current receive packet index",
                                                                new PRIRORA.CmdInterp.MenuItemSite(ReceiveIndexCommand)));
            Singleton<PRIRORA.CmdInterp.ControlToken>.Instance.ToggleStream(type1);
        }

        private void AddCommand(PRIRORA.CmdInterp.StreamStream command)
        {
            string item;
            // Acts only when the Address argument was obtained. Otherwise the command does
            // nothing.
            if (command.DisconnectServer("Address", out item))
            {
                AttachContext(item);
            }
        }

        private void RemoveCommand(PRIRORA.CmdInterp.StreamStream command)
        {
            string item;
            if (command.DisconnectServer("Address", out item))
            {
                CloseConfig(item);
            }
        }

        private void ClearCommand()
        {
            DisableNode();
        }

        private void ShowCommand()
        {
            lock (syncRoot)
            {
                Console.WriteLine("Addresses={0}", forwarders.Count);
                foreach (KeyValuePair<string, ReferenceManager> pair in forwarders)
                {
                    Console.WriteLine("Forwarder: {0}", pair.ToString());
                }
            }
        }

        private void SocketCommand()
        {
            lock (syncRoot)
            {
                foreach (KeyValuePair<string, ReferenceManager> pair in forwarders)
                {
                    Console.WriteLine("Forwarder: {0}", pair.Key);
                    // Prints the remote endpoint and connection state of each channel socket for
                    // this address.
                    pair.Value.DisconnectServer();
                }
            }
        }

        private void TestCommand()
        {
            Console.WriteLine("Sending a 4 byte packet of zeros...");
            // BitConverter.GetBytes of the int 0 gives 4 zero bytes. These go to every channel of
            // every destination.
            byte[] data = BitConverter.GetBytes(0);
            lock (syncRoot)
            {
                List<ReferenceManager> list = forwarders.Values.ToList<ReferenceManager>();
                list.ForEach(forwarder => forwarder.RebuildStore(data));
            }
        }

        private void ReceiveIndexCommand()
        {
            // The counter is read here without taking syncRoot.
            Console.WriteLine("Receive packet index: {0}", receivePacketIndex);
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Unlike AttachContext, this does not check for an existing key, so Dictionary.Add throws
        /// ArgumentException on a duplicate. The caller must hold syncRoot.
        /// </summary>
        private void AddForwarder(string address)
        {
            forwarders.Add(address, new ReferenceManager(address));
        }
        #endregion
    }
}
