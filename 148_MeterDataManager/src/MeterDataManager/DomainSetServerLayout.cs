/*
 * Keeps one meter data listener per DSP network and a set of forwarders keyed by destination
 * address string, and passes the packets of a single network to every forwarder. The constructor
 * builds the listeners: Primary always, and Secondary only when redundant networks are enabled.
 * Each listener calls SortReference from its own receive thread. SortReference picks which
 * network's packets go on, using a 200 ms failover rule, and hands each accepted packet to all
 * forwarders under _mLock. The forwarder set is replaced by UncheckMethod or edited one address at
 * a time through diagnostics commands registered at construction.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Options;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace MeterDataManager
{
    /// <summary>
    /// This class manages the meter data receiver instances on the multiple DSP networks.
    /// </summary>
    public class DomainSetServerLayout
    {
        #region Constants and Static Variable

        /// <summary>
        /// Silence on the network in use, in milliseconds, after which a packet from the other
        /// network takes over forwarding.
        /// </summary>
        private const int FailoverTimeMs = 200;

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("MeterDataForwarder", SourceLevels.Error);

        #endregion

        #region Private Fields

        /// <summary>
        /// Counts only packets that SortReference accepts and forwards, and is shown by the RECIDX
        /// command; test and fake packets do not change it.
        /// </summary>
        private uint _mReceivePacketIndex;

        private readonly object _mLock = new object();

        /// <summary>
        /// Holds one listener per network rank, filled only in the constructor; QuoteReference and
        /// SenderCommand index it by rank.
        /// </summary>
        private readonly Dictionary<NetworkRank, MethodDictionaryServerLayout> _mListeners =
            new Dictionary<NetworkRank, MethodDictionaryServerLayout>();

        /// <summary>
        /// Forwarders keyed by the exact address string; every read or change of this dictionary is
        /// done under _mLock.
        /// </summary>
        private readonly Dictionary<string, PartitionCollectionServerLayout> _mForwarders = new Dictionary<string, PartitionCollectionServerLayout>();
        /// <summary>
        /// Starts at the enum's default value, and _mLastPacketTickCount starts at 0; both are set
        /// only in SortReference.
        /// </summary>
        private NetworkRank _mNetworkInUse;
        private int _mLastPacketTickCount;

        #endregion

        #region Constructors

        /// <summary>
        /// Each listener is given this instance so its receive thread can report packets through
        /// SortReference. The diagnostics addin is registered once per instance.
        /// </summary>
        public DomainSetServerLayout()
        {
            _mListeners.Add(NetworkRank.Primary, new MethodDictionaryServerLayout(NetworkRank.Primary, this));
            if (Options.Options.SupportsRedundantNetworksForDsp)
            {
                _mListeners.Add(NetworkRank.Secondary,
                                      new MethodDictionaryServerLayout(NetworkRank.Secondary, this));
            }
            AddDiagnosticsAddin();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Expects one sender address per configured network: index 0 goes to Primary and index 1
        /// to Secondary. A list of the wrong length is logged and ignored, so neither listener
        /// changes.
        /// </summary>
        public void QuoteReference(List<string> meterDataSenders)
        {
            // With redundancy enabled the list must hold exactly 2 entries; without it, exactly 1.
            if (meterDataSenders.Count !=
                (Options.Options.SupportsRedundantNetworksForDsp ? 2 : 1))
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                       "SetNewMeterSourceIpAddresses given invalid number of addresses ({0}).",
                                       meterDataSenders.Count);
                return;
            }
            _mListeners[NetworkRank.Primary].GenerateDockingPane(meterDataSenders[0]);
            if (Options.Options.SupportsRedundantNetworksForDsp)
            {
                _mListeners[NetworkRank.Secondary].GenerateDockingPane(meterDataSenders[1]);
            }
        }

        /// <summary>
        /// Replaces the forwarder set with the given list: new addresses are added, addresses no
        /// longer listed are removed, and addresses in both lists keep their existing forwarder. A
        /// null list is ignored.
        /// </summary>
        public void UncheckMethod(List<string> addresses)
        {
            if (addresses == null)
            {
                return;
            }
            TraceSource.TraceEvent(TraceEventType.Information, 0, "SetNewForwardAddressList called with {0} addresses", addresses.Count);
            // The per-address lines are written only when Information tracing is enabled, so the
            // loop is skipped otherwise.
            if (TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                foreach (string a in addresses)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "SetNewForwardAddressList address={0}", a);
                }
            }
            lock (_mLock)
            {
                try
                {
                    // The old keys are copied before any change, so only addresses that were
                    // present before this call are checked for removal.
                    List<string> oldAddresses = _mForwarders.Keys.ToList();
                    foreach (string address in addresses)
                    {
                        // AddAddress takes _mLock again, which is allowed because a C# lock can be
                        // re-entered by the thread that holds it. Duplicate entries in the list
                        // are skipped there.
                        AddAddress(address);
                    }
                    foreach (string address in oldAddresses)
                    {
                        if (!addresses.Contains(address))
                        {
                            RemoveAddress(address);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                           "Exception when adding new address list: {0}",
                                           ex);
                }
            }
        }

        /// <summary>
        /// Creates a forwarder only for an address not already present, so adding the same address
        /// twice has no effect.
        /// </summary>
        private void AddAddress(string address)
        {
            lock (_mLock)
            {
                try
                {
                    if (!_mForwarders.ContainsKey(address))
                    {
                        _mForwarders.Add(address, new PartitionCollectionServerLayout(address));
                    }
                }
                catch (System.Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                           "Cannot add address {0}, exception '{1}'", address, ex);
                }
            }
        }

        /// <summary>
        /// An address that is not present is ignored.
        /// </summary>
        private void RemoveAddress(string address)
        {
            lock (_mLock)
            {
                try
                {
                    if (_mForwarders.ContainsKey(address))
                    {
                        // QuoteReference is called on the forwarder before it leaves the
                        // dictionary, the same order used in ClearAllAddresses.
                        _mForwarders[address].QuoteReference();
                        _mForwarders.Remove(address);
                    }
                }
                catch (System.Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                           "Cannot remove address {0}, exception '{1}'", address, ex);
                }
            }
        }

        private void ClearAllAddresses()
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                                   "ClearAllForwardAddresses called");
            lock (_mLock)
            {
                try
                {
                    // Every forwarder gets QuoteReference before the whole dictionary is cleared.
                    foreach (KeyValuePair<string, PartitionCollectionServerLayout> kvp in _mForwarders)
                    {
                        kvp.Value.QuoteReference();
                    }
                    _mForwarders.Clear();
                }
                catch (System.Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                           "Exception when clearing addresses: {0}",
                                           ex);
                }
            }
        }

        /// <summary>
        /// Forwards a packet only if it comes from the network in use, or if the network in use has
        /// been silent for more than FailoverTimeMs. For example, with Primary in use and its last
        /// packet at tick 1000, a Secondary packet at tick 1150 (delta 150) is dropped. A Secondary
        /// packet at tick 1250 (delta 250) switches _mNetworkInUse to Secondary and is forwarded.
        /// </summary>
        public void SortReference(NetworkRank whichDspNetwork, byte[] data)
        {
            int tickCount = System.Environment.TickCount;
            // We only forward data from one DSP network at a time. We do this for two reasons:
            // 1) So we don't get duplicated data
            // 2) To minimize the chance of causing corruption of dual network data by mixing packets
            //		from each networks processors
            // So we perform failover based on the time between received packets. If we don't
            // receive any packets on a particular network then 200 milliseconds after the last packet
            // received on the other network we switch to the other network.
            bool switchNetworksOrIsInUse = false;
            if (whichDspNetwork == _mNetworkInUse)
            {
                switchNetworksOrIsInUse = true;
            }
            else
            {
                // Only forwarded packets update _mLastPacketTickCount, so this delta measures
                // silence on the network currently in use.
                int timeDelta = tickCount - _mLastPacketTickCount;
                // A negative difference is also treated as expired and causes a switch.
                if (timeDelta > FailoverTimeMs || timeDelta < 0)
                {
                    switchNetworksOrIsInUse = true;
                    _mNetworkInUse = whichDspNetwork;
                }
            }
            if (switchNetworksOrIsInUse)
            {
                lock (_mLock)
                {
                    _mReceivePacketIndex++;
                    // The values are copied to a list before the ForEach call, and the lock keeps
                    // the forwarder set from changing while the packet is handed to each one.
                    _mForwarders.Values.ToList().ForEach(c => c.DisconnectAspect(data));
                }
                // Recorded only for accepted packets; dropped packets from the fallback network
                // never restart the timer.
                _mLastPacketTickCount = tickCount;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Registers the FORWarder command group with the PathConverter singleton. ADD and REM take
        /// an Address argument, and the other commands take none.
        /// </summary>
        private void AddDiagnosticsAddin()
        {
            PartitionSerializer diagnosticsAddin = new PartitionSerializer("FORWarder", "Data forwarder diagnostics");

            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("ADD", "Add IP address to send list",
                                                new MethodAttribute(AddCommand),
                                                new TextFileManager("Address", "IPaddress")));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("REM", "Remove IP address from send list",
                                                new MethodAttribute(RemoveCommand),
                                                new TextFileManager("Address", "IPaddress")));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("CLR", "Clear all IP addresses from list",
                                                new SymbolOptions(ClearCommand)));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("SHOW", "Show IP Address list", new SymbolOptions(ShowCommand)));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("SOCK", "Show IP Address list", new SymbolOptions(SockCommand)));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("SENDER", "Show IP Address(es) of sender whose meter data is being forwarded", new SymbolOptions(SenderCommand)));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("TEST", "Send some test packets", new SymbolOptions(TestCommand)));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("RECIDX", "Show the current receive packet index", new SymbolOptions(ReceiveIndexCommand)));
            diagnosticsAddin.CheckMenuItem(new TreeNodeSerializer("FAKE", "Generate fake meter values", new SymbolOptions(FakeCommand)));

            Singleton<PathConverter>.Instance.AddAddin(diagnosticsAddin);
        }

        /// <summary>
        /// If runlist.UncheckMethod returns false for the Address argument, the command does
        /// nothing.
        /// </summary>
        private void AddCommand(DriveInfo runlist)
        {
            if (runlist.UncheckMethod("Address", out string address))
            {
                AddAddress(address);
            }
        }

        private void RemoveCommand(DriveInfo runlist)
        {
            if (runlist.UncheckMethod("Address", out string address))
            {
                RemoveAddress(address);
            }
        }

        private void ClearCommand()
        {
            ClearAllAddresses();
        }

        /// <summary>
        /// Prints the count and then each key/value pair while holding _mLock, so the list cannot
        /// change during printing.
        /// </summary>
        private void ShowCommand()
        {
            lock (_mLock)
            {
                System.Console.WriteLine("Addresses={0}", _mForwarders.Count);
                foreach (KeyValuePair<string, PartitionCollectionServerLayout> kvp in _mForwarders)
                {
                    System.Console.WriteLine("Forwarder: {0}", kvp);
                }
            }
        }

        private void SockCommand()
        {
            lock (_mLock)
            {
                // Calls UncheckMethod on each forwarder after printing its key, holding _mLock for
                // the whole pass.
                foreach (KeyValuePair<string, PartitionCollectionServerLayout> kvp in _mForwarders)
                {
                    System.Console.WriteLine("Forwarder: {0}", kvp.Key);
                    kvp.Value.UncheckMethod();
                }
            }
        }

        /// <summary>
        /// Shows each listener's configured sender string, as given, next to its rank. The rank
        /// equal to _mNetworkInUse is marked "in use" and any other rank "fallback".
        /// </summary>
        private void SenderCommand()
        {
            System.Console.WriteLine("Configured to listen to incoming meter data from:");
            foreach (KeyValuePair<NetworkRank, MethodDictionaryServerLayout> kvp in _mListeners)
            {
                System.Console.WriteLine("  {0}: \"{1}\" ({2})", kvp.Key,
                                  kvp.Value.UncheckMethod, kvp.Key == _mNetworkInUse
                                                                   ? "in use"
                                                                   : "fallback");
            }
        }

        private void TestCommand()
        {
            System.Console.WriteLine("Sending a 4 byte packet of zeros...");
            // GetBytes of the int 0 gives the 4 zero bytes that every forwarder receives.
            byte[] data = System.BitConverter.GetBytes(0);
            lock (_mLock)
            {
                _mForwarders.Values.ToList().ForEach(c => c.DisconnectAspect(data));
            }
        }

        /// <summary>
        /// The generator runs on a background thread, so it does not keep the process alive, and it
        /// has no stop path once started.
        /// </summary>
        private void FakeCommand()
        {
            Thread generateThread = new Thread(GenerateFakeMeterValues)
            {
                Name = "Fake Meter Values",
                IsBackground = true
            };
            ToolbarEventArgsServerLayout.UncheckMethod(generateThread);
            generateThread.Start();
        }

        /// <summary>
        /// Builds packets and sends them straight to the forwarders, bypassing SortReference, so
        /// network selection and the receive packet index are unchanged.
        /// </summary>
        private void GenerateFakeMeterValues()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            System.Random rnd = new System.Random();
            int seq = 0;
            while (true)
            {
                // Size is 16 header bytes plus 500 floats of 4 bytes each: 16 + 500 × 4 = 2016.
                byte[] data = new byte[2016];

                byte[] bytes = System.BitConverter.GetBytes(seq);
                // Header layout: sequence number at offset 0, zeros at offsets 4 and 8, and the
                // value 499 at offset 12, each a 4-byte int.
                System.Buffer.BlockCopy(bytes, 0, data, 0, 4);
                bytes = System.BitConverter.GetBytes(0);
                System.Buffer.BlockCopy(bytes, 0, data, 4, 4);
                bytes = System.BitConverter.GetBytes(0);
                System.Buffer.BlockCopy(bytes, 0, data, 8, 4);
                bytes = System.BitConverter.GetBytes(499); // Num Meter Mirrors
                System.Buffer.BlockCopy(bytes, 0, data, 12, 4);

                for (int index = 0; index < 500; index++)
                {
                    bytes = System.BitConverter.GetBytes((float)rnd.NextDouble());
                    // Float number index goes at offset 16 + index × 4; the last one (index 499)
                    // fills bytes 2012 to 2015.
                    System.Buffer.BlockCopy(bytes, 0, data, 16 + index * 4, 4);
                }

                lock (_mLock)
                {
                    _mForwarders.Values.ToList().ForEach(c => c.DisconnectAspect(data));
                }
                seq++;
                // The sequence runs from 0 to 23, and after each full run of 24 packets the thread
                // sleeps 40 ms.
                if (seq >= 24)
                {
                    seq = 0;
                    System.Threading.Thread.Sleep(40);
                }
            }
        }

        /// <summary>
        /// Reads the counter without taking _mLock.
        /// </summary>
        private void ReceiveIndexCommand()
        {
            System.Console.WriteLine("Receive packet index: {0}", _mReceivePacketIndex);
        }

        #endregion
    }
}
