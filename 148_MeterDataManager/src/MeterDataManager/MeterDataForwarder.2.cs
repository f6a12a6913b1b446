using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Maintains and handles UDP forwarding of meter data.
    /// </summary>
    public class MeterDataForwarder
    {
        #region Private Constants

        /// <summary>
        /// During this interval, we will consider a sender non-new
        /// and keep using the same source that we've had bufore.
        /// This is for avoiding (alleged) switching of network rank
        /// DSP A/B for each packet.
        /// </summary>
        private const int SenderHoldoffMilliseconds = 200;

        #endregion Private Constants

        #region Private Fields

        /// <summary>
        /// Trace source for meter data manager forwarding.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataForwarder", SourceLevels.Error, true, false);

        /// <summary>
        /// Index of last received meter data packet.
        /// 
        /// Access must be thread safe!
        /// </summary>
        private uint receivePacketIndex;

        /// <summary>
        /// Tick when meter data was last forwarded.
        /// </summary>
        private int lastReceiveTick;

        /// <summary>
        /// Network rank of the sender whose meter data is forwarded.
        /// </summary>
        private NetworkRank currentSenderRank;

        /// <summary>
        /// True while generating packets.
        /// 
        /// Used to cause ending of sample generator thread.
        /// </summary>
        private bool generatingFakeValues;

        /// <summary>
        /// Used to toggle meter values.
        /// </summary>
        private bool overloadFakeValues;

        /// <summary>
        /// Lock for this object.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Forwarders keyed by their endpoint string.
        /// </summary>
        private readonly Dictionary<string, DiskCollectionRegistryTree> forwarders=
                    new Dictionary<string, DiskCollectionRegistryTree>();

        /// <summary>
        /// Snapshot of the forwarders, used when sending.
        /// </summary>
        private List<DiskCollectionRegistryTree> forwarderList = new List<DiskCollectionRegistryTree>();

        /// <summary>
        /// Dictionary mapping meter data network ranks to their listeners.
        /// </summary>
        private readonly Dictionary<NetworkRank, MeterDataDspListener> listeners =
            new Dictionary<NetworkRank, MeterDataDspListener>();

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Creates a listener for each network rank in use
        /// and registers the diagnostics commands.
        /// </summary>
        public MeterDataForwarder()
        {
            // The primary listener always exists; the backup one exists only when redundant DSP
            // networks are supported, and other methods index listeners on the same condition.
            listeners.Add(NetworkRank.Primary,new MeterDataDspListener (NetworkRank.Primary, this));
            if(Options.Options.SupportsRedundantNetworksForDsp)
            {
                listeners.Add(NetworkRank.Backup,new MeterDataDspListener (NetworkRank.Backup, this));
            }
            RegisterCommands();
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Given list of IP addresses, for primary and maybe backup,
        /// sets IP addresses for meter data source.
        /// </summary>
        /// <param name="addresses">Primary/backup IP addresses.</param>
        public void SetNewMeterSourceIpAddresses(List<string> addresses)
        {
            // The list must hold exactly one address, or two when redundant DSP networks are
            // supported: primary first, then backup. Any other count leaves both sources
            // unchanged.
            if (addresses.Count != (Options.Options.SupportsRedundantNetworksForDsp ? 2 : 1))
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                        "SetNewMeterSourceIpAddresses given invalid number of addresses ({0}).", addresses.Count);
                return;
            }

            listeners[NetworkRank.Primary].SetMeterSourceIpAddress(addresses[0]);
            if (Options.Options.SupportsRedundantNetworksForDsp)
            {
                listeners[NetworkRank.Backup].SetMeterSourceIpAddress(addresses[1]);
            }
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Set new collection of remote endpoints to which to send meter data.
        /// </summary>
        /// <param name="addresses">The collection of addresses in format "address:port".</param>
        public void SetNewForwardEndpointList(List<string> addresses)
        {
            if (addresses == null)
            {
                return;
            }

            PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                "MeterDataForwarder.SetNewForwardEndpointList called with EndPoint(s): {0}.",
                addresses.DetachBookmark(false, true, " "));



            bool removeSucessful = false;
            try
            {
                // AddForwarder and RemoveForwarder take the same lock again; this works because
                // Monitor locks are re-entrant on the same thread.
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);

                //create a copy for the list of existing keys
                //but use the list of endpoint string parameters as actual-
                //  we will update the dictionary accordingly
                List<string> list = forwarders.Keys.ToList();
                //add the new keys that don't already exist
                foreach (
                        string endpoint in
                        addresses
                    )
                {
                    // Endpoints already present are skipped inside AddForwarder, so a repeated
                    // list keeps the existing forwarders rather than recreating them.
                    AddForwarder(endpoint);
                }

                //delete the other keys that were not in the parameter
                foreach (string endpoint in list)
                {
                    if (!addresses.Contains(endpoint))
                    {
                        RemoveForwarder(endpoint);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Exception when adding new endpoint list: {0}", ex);
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Given a string of the form "IPAddress:port" parse it into
        /// an IP address and port number.
        /// </summary>
        /// <param name="stringEndPoint">The endpoint string to parse.</param>
        /// <param name="ipAddress">A string containing the IpAddress portion on return.</param>
        /// <param name="port">The integer port number on return.</param>
        /// <returns>True if the string holds both an address and a valid port.</returns>
        private bool TryParseEndPoint
            (
            string     stringEndPoint,
            out string ipAddress,
            out int    port
            )
        {
            bool success = false;

            // The last colon is used, so everything before it becomes the address part and only
            // the text after it is read as the port.
            int indexLastColon = stringEndPoint.LastIndexOf(':');

            //no port given; not a valid endpoint string
            if (indexLastColon == -1)
            {
                // No colon means there is no port, and the method returns false.
                ipAddress = string.Empty;
                port = -1;
                success = true;
            }
            else
            {
                ipAddress = stringEndPoint.Substring(0, indexLastColon);
                try
                {
                    // Convert.ToInt32 throws on empty, non-numeric or overflowing text. For
                    // example, "host:" or "host:abc" returns false.
                    port = Convert.ToInt32(stringEndPoint.Substring(indexLastColon + 1));
                }
                catch (Exception)
                {
                    port = -1;
                    success = true;
                }
            }

            // success is set only on failure paths, so the negation makes the method return true
            // only when a port was parsed.
            return !success;
        }

        /// <summary>
        /// Creats a meter data forwarder from an endpoint string.
        /// </summary>
        /// <param name="endpoint">An endpoint string of the format "address:port".</param>
        private void AddForwarder(string endpoint)
        {
            string ipAddress;
            int port;

            if (TryParseEndPoint(endpoint, out ipAddress, out port) == false)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Cannot add endpoint \"{0}\" as it's not a valid endpoint string.", endpoint);
                return;
            }

            bool removeSucessful = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);
                //add the endpoint if necessary
                if (forwarders.ContainsKey(endpoint) == false)
                {
                    forwarders.Add(endpoint, new DiskCollectionRegistryTree(ipAddress, port));
                    // The list is replaced rather than changed in place, so the send paths, which
                    // run under the same lock, always walk a complete snapshot.
                    forwarderList = forwarders.Values.ToList();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Cannot add endpoint \"{0}\" (address \"{1}\", port {2}), exception '{3}'", endpoint, ipAddress, port, ex);
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Removes an endpoint from the reference dictionary object.
        /// </summary>
        /// <param name="endpoint">The endpoint to remove.</param>
        private void RemoveForwarder(string endpoint)
        {
            bool removeSucessful = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);
                //remove the endpoint if found
                if (forwarders.ContainsKey(endpoint))
                {
                    // JoinAspect is called on the forwarder before it is dropped from the
                    // dictionary and the snapshot.
                    forwarders[endpoint].JoinAspect();
                    forwarders.Remove(endpoint);
                    forwarderList = forwarders.Values.ToList();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Cannot remove EndPoint \"{0}\", exception '{1}'", endpoint, ex);
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Clear list of endpoints to send meter data to.
        /// </summary>
        private void ClearAllForwardAddresses()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "ClearAllForwardAddresses called");

            bool removeSucessful = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);

                foreach (KeyValuePair<string, DiskCollectionRegistryTree> kvp in forwarders)
                {
                    kvp.Value.JoinAspect();
                }

                forwarders.Clear();

                forwarderList = forwarders.Values.ToList();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Exception when clearing forwarders: {0}", ex);
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Called by MeterDataDspListener when meter data is received.
        /// </summary>
        /// <param name="fromRank">Network rank of the DSP meter data is received from.</param>
        /// <param name="data">Received data.</param>
        public void OnMeterDataReceived(NetworkRank fromRank, byte[] data)
        {
            int nowTick = Environment.TickCount;
            bool ipAddressChanged = false;
            // Packets from the current rank are always forwarded, even though the variable name
            // speaks of an address change.
            if (fromRank == currentSenderRank)
            {
                // same sender as we had last time, no changes required
                ipAddressChanged = true;
            }
            else
            {
                // different sender as we had last time,
                // if it's been a while since we heard from our
                // current sender, then this new sender is "new"
                // again.
                int tickDiff = nowTick - lastReceiveTick;
                if (tickDiff > SenderHoldoffMilliseconds || tickDiff < 0)
                {
                    ipAddressChanged = true;
                    currentSenderRank = fromRank;
                }
            }

            if (ipAddressChanged)
            {
                bool removeSucessful = false;
                try
                {
                    System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);

                    // The index counts forwarded packets only; packets dropped during the holdoff
                    // period are not counted.
                    ++receivePacketIndex;

                    forwarderList.ForEach
                         (
                         delegate(DiskCollectionRegistryTree forwarder)
                         {
                             forwarder.DetachBookmark(data);
                         }
                     );
                }
                finally
                {
                    if (removeSucessful)
                    {
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }

                // The tick is updated only after a forward, so steady traffic from the current
                // rank keeps blocking a switch to the other rank.
                lastReceiveTick = nowTick;
            }
        }
            #endregion Private methods

        #region Commands

        /// <summary>
        /// Register the forwarder diagnostics with the command interpreter
        /// </summary>
        private void RegisterCommands()
        {
            SymbolScope rootMenu = new SymbolScope("FORWarder",
                "Data forwarder diagnostics");

            rootMenu.HideMethod(
                new TeltanexScope("ADD",
                    "Add UDP endpoint to send list",
                        new StoreSet(OnAddCommand),
                    new ComponentCollection("Endpoint", "UDP EndPoint")
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("REM",
                    "Remove UDP endpoint from send list",
                        new StoreSet(OnRemoveCommand),
                    new ComponentCollection("Endpoint", "UDP EndPoint")
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("CLR",
                    "Clear all UDP endpoints from list",
                        new PartitionInfo(OnClearCommand)
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("SHOW",
                    "Show UDP forwarders",
                        new PartitionInfo(OnShowCommand)
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("SOCK",
                    "Show UDP forwarders' socket states",
                        new PartitionInfo(OnSockCommand)
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("SENDER",
                    "Show IP Address(es) of sender whose meter data is being forwarded",
                        new PartitionInfo(OnSenderCommand)
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("TEST",
                    "Send some test packets",
                        new PartitionInfo(OnTestCommand)
                    )
                );

            rootMenu.HideMethod(
                new TeltanexScope("RECIDX",
                    "Show the current receive packet index",
                        new PartitionInfo(OnRecIdxCommand)
                    )
                );

            rootMenu.HideMethod(
            new TeltanexScope("FAKE", "Generate fake meter values (toggle)", new PartitionInfo(OnFakeCommand)));


            rootMenu.HideMethod(
            new TeltanexScope("FAKEOVerLoad", "Overload the generated fake meter values (toggle)", new PartitionInfo(OnFakeOverloadCommand)));
            
            PRIRORA.UtilsLib.Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(rootMenu);
        }


        /// <summary>
        /// Handler for ADD operation issued from command line or menu
        /// </summary>
        /// <param name="parameters">The parameters from which to obtain the endpoint</param>
        void OnAddCommand(IconDesigner parameters)
        {
            string endpoint;
            if (parameters.QuoteOptions("Address", out endpoint))
            {
                AddForwarder(endpoint);
            }
        }

        /// <summary>
        /// Handler for REM operation issued from command line
        /// </summary>
        /// <param name="parameters">The parameters from which to obtain the endpoint</param>
        void OnRemoveCommand(IconDesigner parameters)
        {
            string endpoint;
            if (parameters.QuoteOptions("Address", out endpoint))
            {
                RemoveForwarder(endpoint);
            }
        }

        /// <summary>
        /// Handler for CLR operation issued from command line or menu
        /// </summary>
        private void OnClearCommand()
        {
            ClearAllForwardAddresses();
        }

        /// <summary>
        /// Handler for SHOW operation issued from command line or menu
        /// </summary>
        private void OnShowCommand()
        {
            bool removeSucessful = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);

                //show all of the endpoints in the map
                Console.WriteLine("EndPoints={0}", forwarders.Count);

                foreach (string endpoint in forwarders.Keys)
                {
                    Console.WriteLine("Forwarder: \"{0}\"",
                        endpoint);
                }
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Handler for SOCK operation issued from command line or menu
        /// </summary>
        private void OnSockCommand()
        {
            bool removeSucessful = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);

                foreach (KeyValuePair<string, DiskCollectionRegistryTree> kvp in forwarders)
                {
                    Console.WriteLine("Forwarder: \"{0}\": ", kvp.Key);
                    kvp.Value.UnregisterEditor();
                }
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Handler for SENDER operation issued from command line or menu
        /// </summary>
        private void OnSenderCommand()
        {
            Console.WriteLine("Configured to listen to incoming meter data from:");
            foreach (KeyValuePair<NetworkRank, MeterDataDspListener> source in listeners)
            {
                Console.WriteLine("  {0}: \"{1}\" ({2})",
                    source.Key, source.Value.MeterSourceIpAddress, source.Key == currentSenderRank ? "in use" : "fallback");
            }
        }

        /// <summary>
        /// Handler for TEST operation issued from command line or menu
        /// </summary>

        void OnTestCommand()
        {
            Console.WriteLine("Sending a 4 byte packet of zeros...");
            // BitConverter.GetBytes on the int 0 gives four zero bytes.
            byte[] buffer = BitConverter.GetBytes(0);

            bool removeSucessful = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);
                forwarderList.ForEach
                    (
                    delegate(DiskCollectionRegistryTree forwarder)
                    {
                        forwarder.DetachBookmark(buffer);
                    }
                );
            }
            finally
            {
                if (removeSucessful)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        private void OnFakeCommand()
        {
            // Starting the generator is left to the new thread, which sets the flag itself; a
            // second FAKE issued before the thread runs could start another generator.
            if (generatingFakeValues == false)
            {
                Thread fakeValuesThread = new
                Thread(FakeValuesThreadProc);
                fakeValuesThread.Name = "Fake Meter Values";
                fakeValuesThread.IsBackground = true;
                Utils.StoreEventArgsStubLoader.QuoteOptions(fakeValuesThread);
                fakeValuesThread.Start();
            }
            else
            {
                generatingFakeValues = false;
            }
        }

        private void OnFakeOverloadCommand()
        {
            overloadFakeValues = !overloadFakeValues;
        }

        void OnRecIdxCommand()
        {
            Console.WriteLine("Receive packet index: {0}", receivePacketIndex);
        }
        #endregion Commands

        /// <summary>
        /// Thread entry for generating fake meter values.
        /// </summary>
        void FakeValuesThreadProc()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();

            // Setting the flag to false from OnFakeCommand ends this loop after the packet
            // currently being built.
            generatingFakeValues = true;

            Random rand = new Random();
            int sequence = 0;
            while (generatingFakeValues)
            {
                // Generate sample.
                byte[] data = new byte[16 + 500 * 4];

                byte[] sequenceBytes = BitConverter.GetBytes(sequence);
                Buffer.BlockCopy(sequenceBytes, 0, data, 0, 4);

                byte[] dataOffsetBytes = BitConverter.GetBytes(0);
                Buffer.BlockCopy(dataOffsetBytes, 0, data, 4, 4);

                byte[] nextSequenceBytes = BitConverter.GetBytes(0);
                Buffer.BlockCopy(nextSequenceBytes, 0, data, 8, 4);

                // 499 is the highest index of the 500 meter values that follow the header.
                byte[] maxCounterBytes = BitConverter.GetBytes(499);
                Buffer.BlockCopy(maxCounterBytes, 0, data, 12, 4);

                for (int i = 0; i < 500; ++i)
                {
                    float meterValue = (float)rand.NextDouble();
                    if (overloadFakeValues)
                    {
                        // NextDouble returns a value in [0, 1), so overload moves each value into
                        // [0.25, 1.25).
                        meterValue += 0.25f;
                    }
                    byte[] meterValueBytes = BitConverter.GetBytes(meterValue);
                    Buffer.BlockCopy(meterValueBytes, 0, data, i * 4 + 16, 4);
                }

                bool removeSucessful = false;
                try
                {
                    System.Threading.Monitor.Enter(syncRoot, ref removeSucessful);
                    forwarderList.ForEach
                        (
                        delegate(DiskCollectionRegistryTree forwarder)
                        {
                            forwarder.DetachBookmark(data);
                        }
                    );
                }
                finally
                {
                    if (removeSucessful)
                    {
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }

                ++sequence;
                // Sequences 0 to 23 are sent back to back, followed by a 40 ms pause, giving
                // bursts of 24 packets.
                if (sequence >= 24)
                {
                    sequence = 0;
                    Thread.Sleep(40);
                }
            }
        }
    }
}
