/*
 * Receives meter data datagrams on UDP port 50001 and resends each one to every registered target
 * address. The constructor binds the socket, registers the FORWarder console commands and starts a
 * background receive thread. Each packet is passed to every GroupSerializer in forwarders, keyed
 * by the address string. SearchComponent, UncheckRegistry, ShowDevice and SaveStub change that
 * dictionary, called from the commands and from the destination feed. syncRoot guards both the
 * dictionary and the fan-out, so a list change waits for any packet being forwarded and the
 * reverse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Receives meter data packets and forwards them to a list of target addresses.
    /// </summary>
    internal class TextFileList
    {
        /// <summary>
        /// Port to receive meter data on.
        /// </summary>
        public const int queryID = 50001;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataForwarder", SourceLevels.Error, true, false);

        private readonly UdpClient receiveClient;

        /// <summary>
        /// Counts received datagrams, incremented under syncRoot; as a uint it goes back to 0 after
        /// 4294967295 in an unchecked context.
        /// </summary>
        private uint receiveIndex;

        /// <summary>
        /// Binds to every local interface; the UdpClient constructor throws a SocketException if
        /// the port is already in use.
        /// </summary>
        private readonly IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, queryID);
        /// <summary>
        /// Overwritten by each Receive with the sender's endpoint; only the receive thread touches
        /// it.
        /// </summary>
        private IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keys compare as exact strings, so two spellings of the same IP address give two separate
        /// forwarders.
        /// </summary>
        private readonly Dictionary<string, GroupSerializer> forwarders = new Dictionary<string, GroupSerializer>();

        /// <summary>
        /// Constructs and starts Meter Data Manager
        /// </summary>
        public TextFileList()
        {
            // The bind comes first, so if it fails the constructor throws before any command or
            // thread is set up.
            receiveClient = new UdpClient(localEndPoint);
            RegisterCommands();

            Thread receiveThread = new Thread(ReceiveLoop)
                                    {
                                        IsBackground = true,
                                        Name = "Meter Data Forwarder Receive Thread"
                                    };
            receiveThread.Start();
            CommandTableAspectToken.ExitXmlFile(receiveThread);
        }

        /// <summary>
        /// Add a target address to data forwarder
        /// </summary>
        /// <param name="address">Target IP address.</param>
        public void SearchComponent(string address)
        {
            lock (syncRoot)
            {
                try
                {
                    // A repeated address is ignored. The GroupSerializer is built before Add, so a
                    // constructor exception leaves the dictionary unchanged.
                    if (!forwarders.ContainsKey(address))
                    {
                        forwarders.Add(address, new GroupSerializer(address));
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,  "Cannot add address {0}, exception '{1}'",  address, ex);
                }
            }
        }

        /// <summary>
        /// Removes a target address fromdata forwarder
        /// </summary>
        /// <param name="address">Target IP address.</param>
        public void UncheckRegistry(string address)
        {
            lock (syncRoot)
            {
                try
                {
                    if (forwarders.ContainsKey(address))
                    {
                        // Closes the address's sockets before dropping it, so none is left open
                        // without a reference.
                        forwarders[address].UncheckAction();
                        forwarders.Remove(address);
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,  "Cannot remove address {0}, exception '{1}'", address, ex);
                }
            }
        }

        /// <summary>
        /// Clears all target addresses from data forwarder.
        /// </summary>
        public void ShowDevice()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "ClearAllForwardAddresses called");

            lock (syncRoot)
            {
                try
                {
                    ClearForwarders();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                           "Exception when clearing addresses: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Replaces the list of addresses to forward to with posted list
        /// </summary>
        /// <param name="addresses">New target IP addresses.</param>
        public void SaveStub(List<string> addresses)
        {
            // A null list leaves the current addresses untouched, while an empty list clears them
            // all.
            if (addresses == null)
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Information,
                                   0,
                                   "SetNewForwardAddressList called with {0} addresses", addresses.Count);
            // Skips the per-address loop entirely unless the switch admits Information events.
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                foreach (string address in addresses)
                {
                    trace.TraceEvent(TraceEventType.Information,
                                          0,
                                          "SetNewForwardAddressList address={0}", address);
                }
            }

            lock (syncRoot)
            {
                try
                {
                    // SearchComponent takes syncRoot again on this same thread; Monitor locks are
                    // reentrant, so this does not deadlock.
                    ClearForwarders();

                    // SearchComponent ignores a repeated address and logs an unparsable one, so
                    // every other address in the list is still added.
                    addresses.ForEach(SearchComponent);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error,
                                           0,
                                           "Exception when adding new address list: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Closes and removes all current forwarders.
        /// </summary>
        private void ClearForwarders()
        {
            // Callers must hold syncRoot. Clear runs after the loop because changing the
            // dictionary inside foreach would throw.
            foreach (KeyValuePair<string, GroupSerializer> pair in forwarders)
            {
                pair.Value.UncheckAction();
            }
            forwarders.Clear();
        }

        private void ReceiveLoop()
        {
            CommandTableAspectToken.ExitXmlFile();

            // Runs for the life of the process; any receive or send exception is logged and the
            // next Receive starts.
            while (true)
            {
                try
                {
                    // Blocks until a datagram arrives; the socket's bytes are returned as a new
                    // array.
                    byte[] packet = receiveClient.Receive(ref remoteEndPoint);

                    lock (syncRoot)
                    {
                        receiveIndex++;
                        // ToList gives List.ForEach. Each SortPlugin only starts an asynchronous
                        // send, so the lock is held just long enough to queue the packet on every
                        // channel of every address.
                        forwarders.Values.ToList().ForEach(forwarder => forwarder.SortPlugin(packet));
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                           "Exception when receiving/transmitting: {0}", ex);
                }
            }
        }

        private void RegisterCommands()
        {
            // Commands are registered under the FORWarder set once it is passed to ConnectStore at
            // the end.
            DatabaseSite commandSet = new DatabaseSite("FORWarder", "Data forwarder diagnostics");

            commandSet
                .SelectIcon(new ToolbarOptions("ADD", "Add IP address to send list", AddCommand,
                                         new StubInfo("Address", "IPaddress")));
            commandSet
                .SelectIcon(new ToolbarOptions("REM", "Remove IP address from send list",
                                         RemoveCommand, new StubInfo("Address", "IPaddress")));

            commandSet
                .SelectIcon(new ToolbarOptions("CLR", "Clear all IP addresses from list",
                                         ClearCommand));
            commandSet
                .SelectIcon(new ToolbarOptions("SHOW", "Show IP Address list",
                                         ShowCommand));
            commandSet
                .SelectIcon(new ToolbarOptions("SOCK", "Show IP Address list",
                                         SocketCommand));
            commandSet
                .SelectIcon(new ToolbarOptions("TEST", "Send some test packets",
                                         TestCommand));

            commandSet
                .SelectIcon(new ToolbarOptions("RECIDX", "Show the current receive packet index", ReceiveIndexCommand));

            Singleton<DatabaseScope>.Instance.ConnectStore(commandSet);
        }

        private void AddCommand(PluginTable parameters)
        {
            string address;
            // The address is used only when ExitXmlFile reports that the Address parameter was
            // read.
            if (parameters.ExitXmlFile("Address", out address))
            {
                SearchComponent(address);
            }
        }

        private void RemoveCommand(PluginTable parameters)
        {
            string address;
            if (parameters.ExitXmlFile("Address", out address))
            {
                UncheckRegistry(address);
            }
        }

        private void ClearCommand()
        {
            ShowDevice();
        }

        private void ShowCommand()
        {
            lock (syncRoot)
            {
                Console.WriteLine("Addresses={0}", forwarders.Count);
                foreach (KeyValuePair<string, GroupSerializer> entry in forwarders)
                {
                    Console.WriteLine("Forwarder: {0}", entry.ToString());
                }
            }
        }

        private void SocketCommand()
        {
            lock (syncRoot)
            {
                foreach (KeyValuePair<string, GroupSerializer> entry in forwarders)
                {
                    Console.WriteLine("Forwarder: {0}", entry.Key);
                    // Prints the remote endpoint and Connected state of each channel's socket for
                    // this address.
                    entry.Value.ExitXmlFile();
                }
            }
        }

        private void TestCommand()
        {
            Console.WriteLine("Sending a 4 byte packet of zeros...");
            // GetBytes on an int gives four bytes, here all zero, sent on every channel of every
            // address.
            byte[] packet = BitConverter.GetBytes(0);

            lock (syncRoot)
            {
                forwarders.Values.ToList().ForEach(forwarder => forwarder.SortPlugin(packet));
            }
        }

        private void ReceiveIndexCommand()
        {
            Console.WriteLine("Receive packet index: {0}", receiveIndex);
        }

        private void AddForwarder(string address)
        {
            // Dictionary.Add throws ArgumentException if the address is already a key, and
            // exceptions from the GroupSerializer constructor are not caught here.
            forwarders.Add(address, new GroupSerializer(address));
        }
    }
}
