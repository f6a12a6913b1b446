using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

using System.Diagnostics;

using System.Net;
using System.Net.Sockets;
using System.Threading;

using PRIRORA.Severity;

namespace MeterDataManager
{
    /// <summary>
    /// Listens on one fixed local UDP port per meter source and hands every packet it receives to
    /// the forwarder. A background thread owns the UdpClient, and SetSender signals that thread to
    /// rebuild the client instead of touching the socket from the caller's thread.
    /// </summary>
    internal class MeterSourceListener
    {
        /// <summary>
        /// The trace source name stays the same for every source kind, so messages are told apart
        /// only by the source named in the message text.
        /// </summary>
        private static readonly SeverityTraceSource mTrace = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);

        // Specifies matching between meter data source and local endpoint to receive on.
        private static readonly Dictionary<ForwardedMeterSource, IPEndPoint> mLocalEndPoints = new Dictionary<ForwardedMeterSource, IPEndPoint> {  { ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) },
                                                                                       { ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851)},
                                                                                       { ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863)},
                                                                                       };

        // The meter data source being received messages from.
        private readonly ForwardedMeterSource mMeterDataSource;
        // The forwarder to pass received messages to for forwarding.
        private readonly MeterDataForwarder mMeterDataForwarder;

        /// <summary>
        /// This is created, replaced and nulled only on the receive thread, and null means there is
        /// no usable socket yet.
        /// </summary>
        private UdpClient mUdpClient;

        /// <summary>
        /// This holds the sender string exactly as configured, even when it fails to parse, so the
        /// diagnostics show what was supplied.
        /// </summary>
        private string mSender;

        public string Sender
        {
            get { return mSender; }
        }

        /// <summary>
        /// 65536 bytes is enough for the largest possible UDP datagram, so one Receive never has to
        /// truncate a packet.
        /// </summary>
        private const int kBufferSizeInBytes = 65536;

        /// <summary>
        /// Null when the sender is empty or unparsable. While it is null no client is created, and
        /// the thread waits for a configuration change instead.
        /// </summary>
        private IPAddress mSenderAddress;

        /// <summary>
        /// Set by SetSender on the caller's thread or after a receive failure, and cleared by the
        /// receive thread, which then closes and rebuilds the client.
        /// </summary>
        private bool mNeedReRead;

        /// <summary>
        /// This lets SetSender wake the receive thread early from its wait of up to 4 seconds when
        /// no client can be created.
        /// </summary>
        private readonly AutoResetEvent mConfigDataChanged = new AutoResetEvent(false);

        /// <summary>
        /// Listener to meter source messages of particular sources.
        /// Construct with meter data source type and forwarder to forward incoming messages.
        /// </summary>
        /// <param name="meterDataSource">Meter source being listened to.</param>
        /// <param name="meterDataForwarder">Forwarder messages passed to.</param>
		public MeterSourceListener(ForwardedMeterSource meterDataSource, MeterDataForwarder meterDataForwarder)
        {
            // Both fields are assigned before the thread starts, because ReceiveMeterData reads
            // them straight away.
            mMeterDataSource = meterDataSource;
            mMeterDataForwarder = meterDataForwarder;

            // A background thread, so it never keeps the process alive. It also exits on its own
            // once shutdown begins, within about the 1 second receive timeout.
            var lThread = new Thread(ReceiveMeterData)
            {
                IsBackground = true,
                Name = string.Format("Meter Data {0} DSP Listener Receive Thread", meterDataSource)
            };
            lThread.Start();
            ThreadManager.Add(lThread);
		}

        /// <summary>
        ///Sets new remote sender IP address 
        /// </summary>
        /// <param name="remoteSenderIpAddress">txt value representing a remote IP address to listen for, receive meter data packets from.</param>
        public void SetSender(string remoteSenderIpAddress)
        {
            // Setting the same string again does nothing, so a repeated value does not tear down a
            // working socket.
            if (!string.Equals(remoteSenderIpAddress, mSender))
            {
                mTrace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", mMeterDataSource, remoteSenderIpAddress);

                mSender = remoteSenderIpAddress;

                if (string.IsNullOrEmpty(mSender))
                {
                    mSenderAddress = null;

                }
                else
                {

                    try
                    {
                        // IPAddress.Parse throws FormatException for text that is not an address.
                        // That case is logged and treated the same as having no sender.
                        mSenderAddress = IPAddress.Parse(mSender);
                    }
                    catch (FormatException)
                    {
                        mTrace.TraceEvent(TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", mSender);
                        mSenderAddress = null;
                    }
                }

                // The flag is set before the event so the woken thread sees the re-read request.
                // If the thread is blocked in Receive rather than waiting, it picks up the change
                // after its next receive or timeout.
                mNeedReRead = true;
				mConfigDataChanged.Set();

            }
        }

        /// <summary>
        /// Leaves mUdpClient null on any failure, and the caller treats that as a signal to retry
        /// later. The attempt counter only controls whether logging is throttled, not how often
        /// retries happen.
        /// </summary>
        private void CreateAndBindUdpClient(int attempt)
        {
            if (mSenderAddress != null)
            {
                // Exponential log throttling keeps a persistently failing bind from flooding the
                // trace on every retry of up to 4 seconds.
                var notThrottled = !ExpBackoffThrottler.ShouldThrottle(attempt);
                if (notThrottled)
                {
                    mTrace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, mMeterDataSource, mSenderAddress);
                }
				
                try
                {
                    // Lookup the end point for the client to use.
                    IPEndPoint lLocalEndPoint;
                    if (mLocalEndPoints.TryGetValue(mMeterDataSource, out lLocalEndPoint))
                    {

                        // Binds to the fixed per-source port on all interfaces. A second bind to
                        // the same port fails here with a SocketException.
                        var lUdpClient = new UdpClient(lLocalEndPoint);
                        // Connecting filters the datagrams the socket delivers to those from the
                        // sender's address. Port 0 is passed here.
                        lUdpClient.Connect(mSenderAddress, 0);

                        // Arbitrary receive timeout so that system can shut down without too much delay.
                        lUdpClient.Client.ReceiveTimeout = 1000;
                        // The receive buffer is set after the bind, and the client is published to
                        // the field only once it is fully configured.
                        lUdpClient.Client.ReceiveBufferSize = kBufferSizeInBytes;

                        mUdpClient = lUdpClient;

                        mTrace.TraceEvent(TraceEventType.Information, 0,
                            "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", mMeterDataSource, lLocalEndPoint, mSenderAddress, attempt);
                    }
                    else
                    {
                        mTrace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", mMeterDataSource);
                    }
                
				}
                catch (SocketException lSocketException)
                {
                    if (notThrottled)
                    {
                        mTrace.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", lSocketException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Always leaves mUdpClient null, even if Close throws, so the next loop pass recreates the
        /// client.
        /// </summary>
        private void CloseUdpClient()
        {
            try
            {
                if (mUdpClient != null)
                {
                    mTrace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", mMeterDataSource);

                    mUdpClient.Close();
                }
            }
            catch(Exception e)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", e);
            }

            mUdpClient = null;
        }

        /// <summary>
        /// Thread function for meter data source listener. Waits for data sent to UDP port. 
        /// If data received then passes it to forwarder. Function closes itself on termination
        /// from LifetimeManagement.
        /// </summary>
        private void ReceiveMeterData()
        {
            // Registers the current thread with ThreadManager from inside the thread.
            ThreadManager.Add();

            // Counts creation attempts since the last reconfiguration. It restarts at 0 on each
            // re-read so that logging becomes verbose again.
            var channelCreationAttempt = 0;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // Test whether to re-read the configured Sender.
                    if (mNeedReRead)
                    {
                        // The flag is cleared before the client is closed, so a SetSender arriving
                        // during the rebuild sets it again and is not lost.
                        mNeedReRead = false;

                        CloseUdpClient();
                        channelCreationAttempt = 0;
                    }

                    // First check whether to create & bind client.
                    if (mUdpClient == null)
                    {
                        // The first attempt after a reset is numbered 1.
                        channelCreationAttempt++;
                        CreateAndBindUdpClient(channelCreationAttempt);
                        if (mUdpClient == null)
                        {
                            // Receive will cause an exception due to no endpoints to receive from.
                            // Rather than relying on a timeout that may be smaller than the time
                            // between configuration data changing (setting of mConfigDataChanged)
                            // wait on any configuration change event.
                            const int kMsConfigurationChangeMaxWaitTime = 4000;
                            // The return value is ignored. Whether the wait was signalled or timed
                            // out, the loop simply tries again.
                            mConfigDataChanged.WaitOne(kMsConfigurationChangeMaxWaitTime);
                        }
                        else
                        {
                            mTrace.TraceEvent(TraceEventType.Information, 0,
                                "Listening for {0} meter data from {1}.", mMeterDataSource, mSender);
                        }
                    }
                    else
                    {
                        // Receive meter data from the socket (timing out so that the application shuts down cleanly).
                        IPEndPoint lRemoteIpEndPoint = null;
                        // Receive blocks for up to the 1000 ms ReceiveTimeout and then throws a
                        // SocketException with error 10060, which the handler below treats as
                        // normal.
                        var lMeterDataPacket = mUdpClient.Receive(ref lRemoteIpEndPoint);

                        // Pass meter data to forwarder for processing & forwarding.
                        mMeterDataForwarder.ProcessIncomingMeterData(mMeterDataSource, lMeterDataPacket);
                    }
                }
                catch (Exception lException)
                {
                    // Error code 10060 is the Winsock timeout error. It is expected on every quiet
                    // second and must not force a socket rebuild.
                    var lSocketException = lException as SocketException;
                    // Any other exception, including one from ProcessIncomingMeterData, forces the
                    // socket to be closed and recreated on the next loop pass.
                    if (lSocketException == null || lSocketException.ErrorCode != 10060)
                    {
                        mTrace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", lException);
                        
                        // Need reset as probable issue with underlying udp client.
                        mNeedReRead = true;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Receives UDP packets of meter data from the configured meter sources and forwards each of them
    /// to a set of UDP forwarders in the meter data network.
    /// </summary>
    public class MeterDataForwarder
    {
        /// <summary>
        /// Guards both the forwarder dictionary and every send to the forwarders, so no send uses a
        /// forwarder while it is being closed.
        /// </summary>
        private readonly object mMeterDataForwardersLock = new object();

        // The forwarders are keyed by the destination endpoint string.
        private readonly Dictionary<string, UdpMeterDataForwarder> mMeterDataForwarders = new Dictionary<string, UdpMeterDataForwarder>();

        // Copy made when modified so that iterating doesn't require a lock in ProcessIncomingMeterData().
        private List<UdpMeterDataForwarder> mSnapshotOfCurrentForwarders = new List<UdpMeterDataForwarder>();

        // Used as a check that packet sequence number monotonically increases.
        private uint mPacketSequenceNo;

        // Latest time the timestamp (when underlying ticks counter wraps) or meter data source changes. Used to determine timeout since last Meter data message.
        private int mMsTimeOfLatestPacket;

        // Maximum number of milliseconds between meter data packets from the same source which are part of the same meter data set/update.
        private const int kMsDataTimeout = 200;

        /// <summary>
        /// Defaults to the first enum value. The DSP source that matches this value is accepted
        /// without any timeout check.
        /// </summary>
        private ForwardedMeterSource mSenderOfLatestMeterDataPacket;

        // Dictionary of meter data sources and the listener to incoming meter data packets from them.
        private readonly Dictionary<ForwardedMeterSource, MeterSourceListener> mMeterSourceListeners = new Dictionary<ForwardedMeterSource, MeterSourceListener>();

        // Diagnostics variables.
        private bool mGenerateFakeDspMeterData;
        /// <summary>
        /// These flags are written by console commands and read by the generator threads without a
        /// lock.
        /// </summary>
        private bool mOverloadDspGenerator;
        private bool mGenerateFakeDawMeterData;
        private bool mOverloadDawGenerator;


        /// <summary>
        /// Constructor for meter data forwarder. Registers the diagnostics and creates the 3 possible
        /// meter data source listeners.
        /// </summary>
        public MeterDataForwarder()
        {
            // Add a meter source listener for the primary DSP forwarder.
            mMeterSourceListeners.Add(ForwardedMeterSource.DspPrimary, new MeterSourceListener(ForwardedMeterSource.DspPrimary, this));

            // Do we support redundant Network for DSP? Then add a listener for Network B forwarder.
            if (Options.Options.SupportsRedundantNetworksForDsp)
            {
                // With redundant networks, the secondary listener binds its own port, 15851,
                // alongside the primary on 15850.
                mMeterSourceListeners.Add(ForwardedMeterSource.DspSecondary, new MeterSourceListener(ForwardedMeterSource.DspSecondary, this));
            }

            // Do we have DAW control (assigner or control surface)? Then add a meter source listener for DAW forwarder.
            if (Options.Options.HasDawControl)
            {
                // The DAW listener bypasses the DSP switching logic in ProcessIncomingMeterData.
                mMeterSourceListeners.Add(ForwardedMeterSource.DawControl, new MeterSourceListener(ForwardedMeterSource.DawControl, this));
            }

            // Runs after the listeners exist, so the SENDER command always lists a complete
            // dictionary.
            RegisterDiagnostics();
        }

        /// <summary>
        /// Source of this application's meter data trace
        /// </summary>
        private static readonly SeverityTraceSource mTrace = new SeverityTraceSource("MeterDataForwarder", SourceLevels.Information);

        /// <summary>
        /// Set a new remote IP address for a given meter 
        /// source to listen to. If no address is provided then
        /// no meter data will be processed from the meter 
        /// source.
        /// </summary>
        /// <param name="forwardedMeterSource">Meter source to listen to meter data for.</param>
        /// <param name="remoteSenderIpAddress">The remote sender's IP Address to listen to meter data for.</param>
        public void SetNewMeterSourceIpAddress(ForwardedMeterSource forwardedMeterSource, string remoteSenderIpAddress)
        {
            // Sources whose listener was not created for this installation are rejected here
            // rather than silently ignored.
            MeterSourceListener lMeterSourceListener;

            // If the meter source is invalid for this installation, then don't set a new address for it.
            if (!mMeterSourceListeners.TryGetValue(forwardedMeterSource, out lMeterSourceListener))
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "SetNewMeterSourceIpAddress given unsupported meter source {0}.", forwardedMeterSource);
                // The return happens without calling SetSender, so no socket for an unsupported
                // source is ever created.
                return;
            }

            lMeterSourceListener.SetSender(remoteSenderIpAddress);
        }

        /// <summary>
        /// Sets the list of forwarder EndPoints to send received meter data packets out.
        /// Ensures existing meter data forwarders are in this list and new ones are
        /// both created and added.
        /// </summary>
        /// <param name="newEndPoints"></param>
        public void SetNewForwardEndPointList(List<string> newEndPoints)
        {
            // A null list is logged as "null" and then treated as an empty list, which removes
            // every forwarder.
            mTrace.TraceEvent(TraceEventType.Information, 0, "MeterDataForwarder.SetNewForwardEndpointList called with EndPoint(s): {0}.", newEndPoints == null
                                                                                                                                        ?  "null" 
                                                                                                                                        : newEndPoints.AsString(false, true, " "));
            // Contains is a linear search on a List, so reconciling n new against m old endpoints
            // costs about n*m comparisons.
            var fwdEndPoints = newEndPoints ?? new List<string>();
            
            // The whole reconciliation holds the lock, so no packet is forwarded while the set is
            // half updated. The nested locks in Add and Remove re-enter the same monitor.
            lock (mMeterDataForwardersLock)
            {
                try
                {

                    // The keys are copied before new endpoints are added, so the newly added ones
                    // are never considered for removal.
                    var oldForwarderEndpoints = mMeterDataForwarders.Keys.ToList();

                    // Add & not already tracked, remove, otherwise ignore.
                    foreach (var fwdEndPoint in fwdEndPoints)
                    {
                        // Duplicates and endpoints that are already present are ignored, which
                        // keeps each existing socket open.
                        AddForwardEndPoint(fwdEndPoint);
                    }

                    foreach (var oldForwarderEndpoint in oldForwarderEndpoints)
                    {
                        if (!fwdEndPoints.Contains(oldForwarderEndpoint))
                        {
                            RemoveForwardEndPoint(oldForwarderEndpoint);
                        }
                    }
                }
                catch (Exception ex)
                {
                    mTrace.TraceEvent(TraceEventType.Error, 0, "Exception when adding new endpoint list: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Tests endpoint string is in correct format address:port. Extracts
        /// address and port for convenience.
        /// </summary>
        /// <param name="endpoint">String format endpoint converted to address and port if valid input given.</param>
        /// <param name="address">Assigned to input endpoint string before : assuming valid input given.</param>
        /// <param name="port">Assigned to input endpoint string after: assuming valid input given.</param>
        /// <returns>true if endpoint input string in 'address:port' format false otherwise.</returns>
        static bool IsValidEndPointString(string endpoint, out string address, out int port)
        {
            var fail = false;
            // The function throws on a null endpoint because it calls LastIndexOf on it.
            var columnIndex = endpoint.LastIndexOf(':');
            if (columnIndex == -1)
            {
                address = string.Empty;
                port = -1;
                fail = true;
            }
            else
            {
                address = endpoint.Substring(0, columnIndex);
                try
                {
                    // An empty or non-numeric port, such as "host:", makes Convert.ToInt32 throw,
                    // and the string is then rejected.
                    port = Convert.ToInt32(endpoint.Substring(columnIndex + 1));
                }
                catch (Exception)
                {
                    port = -1;
                    fail = true;
                }
            }
            return !fail;
        }

        /// <summary>
        /// Adds a particular endpoint to the meter data forwarders. Creates new forwarder
        /// of meter data packets if endpoint not already being forwarded to. Logs on exception.
        /// </summary>
        /// <param name="endpoint">String endpoint in 'address:port' format.</param>
        private void AddForwardEndPoint(string endpoint)
        {
            // The string is validated outside the lock. Only the dictionary update needs to be
            // protected.
            string lIpAddressStr;
            int lIpPortNo;
            if (!IsValidEndPointString(endpoint, out lIpAddressStr, out lIpPortNo))
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "Cannot add endpoint \"{0}\" as it's not a valid endpoint string.", endpoint);
                return;
            }
            
            lock (mMeterDataForwardersLock)
            {
                try
                {
                    // The dictionary key is the raw endpoint string, so re-adding the same string
                    // keeps the existing forwarder and socket.
                    if (!mMeterDataForwarders.ContainsKey(endpoint))
                    {
                        mMeterDataForwarders.Add(endpoint, new UdpMeterDataForwarder(lIpAddressStr, lIpPortNo));
                        // A fresh list is published rather than mutating the old one. The snapshot
                        // is only ever replaced whole and never modified in place.
                        mSnapshotOfCurrentForwarders = mMeterDataForwarders.Values.ToList();
                    }
                }
                catch (Exception ex)
                {
                    mTrace.TraceEvent(TraceEventType.Error, 0, "Cannot add endpoint \"{0}\" (address \"{1}\", port {2}), exception '{3}'", endpoint, lIpAddressStr, lIpPortNo, ex);
                }
            }
        }

        /// <summary>
        /// Remove a particular endpoint from the meter data forwarders. Will close underlying
        /// udp client & remove underlying set socket buffer size. Logs on exception.
        /// </summary>
        /// <param name="endpoint">Endpoint to remove from list of meter data forwarders.</param>
        private void RemoveForwardEndPoint(string endpoint)
        {
            lock (mMeterDataForwardersLock)
            {
                try
                {
                    // Removing an unknown endpoint does nothing.
                    if (mMeterDataForwarders.ContainsKey(endpoint))
                    {
                        // The forwarder is closed before it is dropped, so its socket is released.
                        // If Close throws, the entry stays in the dictionary.
                        mMeterDataForwarders[endpoint].Close();
                        mMeterDataForwarders.Remove(endpoint);
                        mSnapshotOfCurrentForwarders = mMeterDataForwarders.Values.ToList();
                    }
                }
                catch (Exception ex)
                {
                    mTrace.TraceEvent(TraceEventType.Error, 0, "Cannot remove EndPoint \"{0}\", exception '{1}'", endpoint, ex);
                }
            }
        }

        /// <summary>
        /// Remove all meter data forwarders.
        /// </summary>
        private void ClearAllForwardAddresses()
        {
            mTrace.TraceEvent(TraceEventType.Verbose, 0, "ClearAllForwardAddresses called");
            lock (mMeterDataForwardersLock)
            {
                try
                {
                    foreach (var lEntry in mMeterDataForwarders)
                    {
                        lEntry.Value.Close();
                    }
                    mMeterDataForwarders.Clear();
                    // After the clear this publishes an empty snapshot.
                    mSnapshotOfCurrentForwarders = mMeterDataForwarders.Values.ToList();
                }
                catch (Exception ex)
                {
                    mTrace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing forwarders: {0}", ex);
                }
            }
        }

        /// <summary>
        /// This function is called when a new Meter packet has been received. Ensures packet has came
        /// from a valid source (switching validity if necessary). Takes each UdpMeterDataForwarder and 
        /// passes on the UDP packet to send.
        /// </summary>
        /// <param name="forwardedMeterSource"></param>
        /// <param name="recData"></param>
        public void ProcessIncomingMeterData(ForwardedMeterSource forwardedMeterSource, byte[] recData)
        {
            // Use time of latest packet to determine whether its timed out. Use current ticks counter value
            // for comparison. Wraps every ~24 days but then so does time of latest packet.
            var lMsCurTicks = Environment.TickCount;
            // Only DSP packets are ever dropped. Packets from any other source are always
            // forwarded.
            var lUpdateForwarders = false;

            // See whether this packet is part of the same meter data 'set'.
            // Meter data source and timestamp used to determine whether sufficient time has passed since the last received
            // packet to assume the next received packet is the first of a new set.
            var isDspSource = forwardedMeterSource == ForwardedMeterSource.DspPrimary || forwardedMeterSource == ForwardedMeterSource.DspSecondary;
            // Primary and backup DSP are mutually exclusive. Only the current sender is forwarded
            // until it has been silent for longer than kMsDataTimeout.
            if (isDspSource)
            {
                // Packets from the current sender pass without any timing check.
                if (forwardedMeterSource == mSenderOfLatestMeterDataPacket)
                {
                    // Packets came from same sender and timer wraparound not detected (since ml
                    // Cur Ticks only wraps every 49 days), so received packets are part of same set.
                    lUpdateForwarders = true;
                }
                else
                {
                    // Unchecked int subtraction makes the elapsed time correct across a TickCount
                    // wrap. For example, a latest time of int.MaxValue-50 and a current time of
                    // int.MinValue+49 give 100.
                    var msElapsedSinceLastPacket = lMsCurTicks - mMsTimeOfLatestPacket;
                    // With a 200 ms timeout, the other DSP source takes over only after the active
                    // one has sent nothing for more than 200 ms. A negative difference also counts
                    // as a switch.
                    if (msElapsedSinceLastPacket > kMsDataTimeout || msElapsedSinceLastPacket < 0)
                    {
                        // Sender has changed or sufficient time has passed from last received packet
                        // so assume packet is start of new meter data set.
                        lUpdateForwarders = true;
                        // The new sender's packet is forwarded, and from then on the previous
                        // sender's packets are dropped.
                        mSenderOfLatestMeterDataPacket = forwardedMeterSource;
                    }
                }
            }
            else
            {
                // Will assume that the default/only sender is behaving and sending recent packets.
                lUpdateForwarders = true;
            }

            // Only forward if packet is from valid source (since last time by timeout or explicit switch).
            if (lUpdateForwarders)
            {
                // Sending happens under the lock so that no forwarder is closed mid-send. A slow
                // send therefore delays reconfiguration.
                lock (mMeterDataForwardersLock)
                {
                    // Increment packet sequence number.
                    mPacketSequenceNo++;

                    // Pass in same packet to all recipients.
                    mSnapshotOfCurrentForwarders.ForEach(lFwdr =>
                    {
                        // Every destination receives the same byte array as was received. Each
                        // forwarder catches its own send failures.
                        lFwdr.SendPacket(recData);
                    });
                }

                if (isDspSource)
                {
                    // Only DSP packets refresh the timestamp, so DAW traffic never delays a DSP
                    // failover.
                    mMsTimeOfLatestPacket = lMsCurTicks;
                }
            }
        }

        /// <summary>
        /// This function is called when a 'send' command is received from Command
        /// Interpreter. It creates a 4 byte zero-containing packet and sends it to all
        /// forwarders.
        /// </summary>
        private void SendTestPackets()
        {
            Console.WriteLine("Sending a 4 byte packet of zeros...");
            // BitConverter.GetBytes of the int 0 gives 4 zero bytes.
            var lPacket = BitConverter.GetBytes(0);

            lock (mMeterDataForwardersLock)
            {
                mSnapshotOfCurrentForwarders.ForEach(lFwdr =>
                                                     lFwdr.SendPacket(lPacket));
            }
        }

        /// <summary>
        /// The same command toggles the generator. It starts a thread when none is running and
        /// otherwise asks the running one to stop.
        /// </summary>
        private void SendFakeDspMeterPackets()
        {
            if (!mGenerateFakeDspMeterData)
            {
                // The running flag is set inside the new thread, so invoking the command twice in
                // quick succession can start two generators.
                var t = new Thread(SendFakeDspMeterPacketsThread)
                {
                    Name = "Fake DSP Meter Values",
                    IsBackground = true
                };
                ThreadManager.Add(t);
                t.Start();
            }
            else
            {
                mGenerateFakeDspMeterData = false;
            }
        }

        private void ToggleOverloadDspGenerator()
        {
            mOverloadDspGenerator = !mOverloadDspGenerator;
        }

        private void SendFakeDawMeterPackets()
        {
            if (!mGenerateFakeDawMeterData)
            {
                var t = new Thread(SendFakeDawMeterPacketsThread)
                {
                    Name = "Fake DAW Meter Values",
                    IsBackground = true
                };
                ThreadManager.Add(t);
                t.Start();
            }
            else
            {
                mGenerateFakeDawMeterData = false;
            }
        }

        private void ToggleOverloadDawGenerator()
        {
            mOverloadDawGenerator = !mOverloadDawGenerator;
        }

        /// <summary>
        /// Sends fake DAW packets straight to the forwarders, bypassing the source switching. It
        /// loops until the flag is cleared.
        /// </summary>
        private void SendFakeDawMeterPacketsThread()
        {
            ThreadManager.Add();
            mGenerateFakeDawMeterData = true;
            Random rand = new Random();
            
            // Chanel/Buseses index.
            int packetSeqNo = 2;
            int noOfPackets = 0;

            while (mGenerateFakeDawMeterData)
            {
                // The header is 20 bytes, followed by 320 samples of 3 bytes each, so bytes 20 to
                // 979 are written and the rest of the 1300 bytes stay zero.
                var payload = new byte[1300]; //This payload is to large to attach to the stream, this is just for testing purposes

                //First 4 bytes are the chanel/Buseses index
                Buffer.BlockCopy(BitConverter.GetBytes(packetSeqNo), 0, payload, 0, 4);

                //Next 4 bytes are number of packets
                Buffer.BlockCopy(BitConverter.GetBytes(noOfPackets), 0, payload, 4, 4);

                //Next 4 bytes are unused
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, payload, 8, 4);

                //Next 4 bytes are sub index (Unused)
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, payload, 12, 4);

                //Next 4 bytes are the Number of samples
                Buffer.BlockCopy(BitConverter.GetBytes(319), 0, payload, 16, 4);

                //Remaining are samples
                for(int index = 0; index < 320; index++)
                {
                    //First 2 bytes are fake data
                    byte fakeData1 = (byte)rand.Next(0, 12);
                    // Each byte is a random value from 0 to 11 inclusive.
                    byte fakeData2 = (byte)rand.Next(0, 12);

                    //Last byte is the overload
                    byte overload = 0;
                    if (mOverloadDawGenerator)
                    {
                        overload = 1;
                    }
                    Buffer.BlockCopy(new byte[3] {fakeData1, fakeData2, overload}, 0, payload, (index * 3) + 20, 3);
                }

                lock (mMeterDataForwardersLock)
                {
                    mSnapshotOfCurrentForwarders.ForEach(lFwdr => lFwdr.SendPacket(payload));
                }

                noOfPackets++;
                // This threshold is 1, so the thread sleeps 40 ms after every packet.
                if (noOfPackets >= 1)
                {
                    noOfPackets = 0;
                    Thread.Sleep(40);
                }
            }
        }

        /// <summary>
        /// Sends bursts of 24 packets every 40 ms straight to the forwarders until the flag is
        /// cleared.
        /// </summary>
        private void SendFakeDspMeterPacketsThread()
        {
            ThreadManager.Add();
            mGenerateFakeDspMeterData = true;
            Random rand = new Random();
            
            // Chanel/Buseses index.
            int packetSeqNo = 0;
            int noOfPackets = 0;

            while (mGenerateFakeDspMeterData)
            {
                // The header is 20 bytes, followed by 500 floats of 4 bytes each, which ends at
                // byte 2020 and fills the buffer exactly.
                var payload = new byte[2020]; //This payload is to large, just for testing purposes

                //First 4 bytes are the chanel/Buseses index
                Buffer.BlockCopy(BitConverter.GetBytes(packetSeqNo), 0, payload, 0, 4);

                //Next 4 bytes are number of packets
                Buffer.BlockCopy(BitConverter.GetBytes(noOfPackets), 0, payload, 4, 4);

                //Next 4 bytes are unused
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, payload, 8, 4);

                //Next 4 bytes are sub index (Unused)
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, payload, 12, 4);

                //Next 4 bytes are the Number of samples
                Buffer.BlockCopy(BitConverter.GetBytes(499), 0, payload, 16, 4);

                //Remaining are samples
                for(int index = 0; index < 500; index++)
                {
                    // NextDouble gives a value in [0, 1). Overload mode shifts this to [0.25,
                    // 1.25) so that some values exceed 1.
                    var fakeData = (float)rand.NextDouble();
                    if (mOverloadDspGenerator)
                    {
                        fakeData += 0.25f;
                    }
                    Buffer.BlockCopy(BitConverter.GetBytes(fakeData), 0, payload, (index*4) + 20 , 4);
                }

                lock (mMeterDataForwardersLock)
                {
                    mSnapshotOfCurrentForwarders.ForEach(lFwdr => lFwdr.SendPacket(payload));
                }

                noOfPackets++;
                // After 24 packets numbered 0 to 23, the counter resets and the thread pauses 40
                // ms.
                if(noOfPackets >= 24)
                {
                    noOfPackets = 0;
                    Thread.Sleep(40);
                }
            }
        }

        /// <summary>
        /// This diagnostic function gives a count of the number of forwarders currently configured.
        /// It also outputs all the forwarder end points.
        /// </summary>
        private void PrintClientList()
        {
            lock (mMeterDataForwardersLock)
            {
                Console.WriteLine("EndPoints={0}", mMeterDataForwarders.Count);
                foreach (var endpoints in mMeterDataForwarders.Keys)
                {
                    Console.WriteLine("Forwarder: \"{0}\"", endpoints);
                }
            }
        }

        /// <summary>
        /// This diagnostic function outputs each forwarder end point together with its
        /// socket end points and sending buffer size.
        /// </summary>
        private void PrintForwarderSockets()
        {
            lock (mMeterDataForwardersLock)
            {
                foreach (var endpoint in mMeterDataForwarders)
                {
                    Console.WriteLine("Forwarder: \"{0}\": ", endpoint.Key);
                    endpoint.Value.PrintSocket();
                }
            }
        }

        /// <summary>
        /// This diagnostic function says the address of each configured meter data sender.
        /// </summary>
        private void GetSender()
        {
            Console.WriteLine("Configured to listen to incoming meter data from:");
            foreach (var meterSourceListener  in mMeterSourceListeners)
            {
                // DSP rows show "in use" when the source matches mSenderOfLatestMeterDataPacket
                // and "fallback" otherwise. Before any switch that is the default enum value.
                Console.WriteLine("  {0}: \"{1}\" ({2})", meterSourceListener.Key, meterSourceListener.Value.Sender,
                                  meterSourceListener.Key == ForwardedMeterSource.DspPrimary ||  meterSourceListener.Key == ForwardedMeterSource.DspSecondary
                                        ? meterSourceListener.Key == mSenderOfLatestMeterDataPacket ? "in use" : "fallback"
                                        : "only source");
            }
        }

        /// <summary>
        /// This diagnostic function tells the current packet receive index.
        /// </summary>
        private void PrintRecIndex()
        {
            // Read without the lock, for display only.
            Console.WriteLine("Receive packet index: {0}", mPacketSequenceNo);
        }

        // This method registers a set of custom commands, with the command interpreter.
        private void RegisterDiagnostics()
        {
            var lFwdrCommands = new CmdLevel("FORWarder", "Data forwarder diagnostics");
            lFwdrCommands.AddCmd(new Cmd("ADD", "Add UDP endpoint to send list", ac_AddForwarder,
                                         new MandatoryArgument("Endpoint", "UDP EndPoint")));
            lFwdrCommands.AddCmd(new Cmd("REM", "Remove UDP endpoint from send list", ac_RemoveForwarder,
                                         new MandatoryArgument("Endpoint", "UDP EndPoint")));
            lFwdrCommands.AddCmd(new Cmd("CLR", "Clear all UDP endpoints from list", ac_RemoveAllForwarders));
            lFwdrCommands.AddCmd(new Cmd("SHOW", "Show UDP forwarders", PrintClientList));
            lFwdrCommands.AddCmd(new Cmd("SOCK", "Show UDP forwarders\' socket states", PrintForwarderSockets));
            lFwdrCommands.AddCmd(new Cmd("SENDER", "Show IP Address(es) of sender whose meter data is being forwarded", GetSender));
            lFwdrCommands.AddCmd(new Cmd("TEST", "Send some test packets", SendTestPackets));
            lFwdrCommands.AddCmd(new Cmd("RECIDX", "Show the current receive packet index", PrintRecIndex));
            lFwdrCommands.AddCmd(new Cmd("FAKEDSP", "Generate fake DSP meter values (toggle)", SendFakeDspMeterPackets));
            lFwdrCommands.AddCmd(new Cmd("FAKEDSPOVerLoad", "Overload the generated fake DSP meter values (toggle)", ToggleOverloadDspGenerator));
            lFwdrCommands.AddCmd(new Cmd("FAKEDAW", "Generate fake Daw meter values (toggle)", SendFakeDawMeterPackets));
            lFwdrCommands.AddCmd(new Cmd("FAKEDAWOVerLoad", "Overload the generated fake Daw meter values (toggle)", ToggleOverloadDawGenerator));
            Singleton<Interp>.Instance.AddCmd(lFwdrCommands);
        }

        private void ac_AddForwarder(UserArgumentValues user_args)
        {
            string endpoint;
            // This looks up the argument "Endpoint", the name the command registers it under.
            if (user_args.GetValueForArgument("Endpoint", out endpoint))
            {
                AddForwardEndPoint(endpoint);
            }
        }

        private void ac_RemoveForwarder(UserArgumentValues user_args)
        {
            string endpoint;
            if (user_args.GetValueForArgument("Endpoint", out endpoint))
            {
                RemoveForwardEndPoint(endpoint);
            }
        }

        private void ac_RemoveAllForwarders()
        {
            ClearAllForwardAddresses();
        }
    }

    /// <summary>
    /// Sends meter packets to one destination through one connected UDP socket. If construction
    /// fails, mClient may be null or unconnected, and later calls rely on the exception handling in
    /// SendPacket.
    /// </summary>
    internal class UdpMeterDataForwarder
    {
        private static readonly SeverityTraceSource mTrace = new SeverityTraceSource("MeterDataForwarder", SourceLevels.Information);
        /// <summary>
        /// Creates UDP forwarder class: a udp client. Sets up socket and socket sending buffer size.
        /// </summary>
        /// <param name="ipAddress">IP address unicast endpoint to send udp meter data packets to.</param>
        /// <param name="port">Port to address unicast end point to send udp meter data packets to.</param>
        public UdpMeterDataForwarder(string ipAddress, Int32 port)
        {
            try
            {
                mClient = new UdpClient();
                // Connect fixes the destination, so Send needs no endpoint. A host name may be
                // resolved at this point.
                mClient.Connect(ipAddress, port);
                // The 5 MiB send buffer is set after Connect. If it fails, the client is kept but
                // its buffer size is left unchanged.
                mClient.Client.SendBufferSize = mSocketBufferSize;
            }
            catch (Exception ex)
			{
                mTrace.TraceEvent(TraceEventType.Error, 0, "Exception in meter forwarder constructor: {0}", ex);
			}
        }

        /// <summary>
        /// Takes UDP packet containing meter data and forwards it to endpoint.
        /// </summary>
        /// <param name="data">TCU Meter data to send by client.</param>
        public void SendPacket(byte[] data)
        {
            try
            {
                // Exceptions here, such as ICMP-reported unreachable errors, are logged on every
                // packet and do not stop the other forwarders.
                mClient.Send(data, data.Length);
            }
            catch (Exception ex)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "Failure in UdpMeter Forwarder.SendPacket: {0}", ex);
            }
        }

        /// <summary>
        /// Closes UDP forwarder before deallocation - closes socket and underlying udp client.
        /// </summary>
        public void Close()
        {
            // This throws if the constructor failed before mClient was assigned.
            // RemoveForwardEndPoint catches that case.
            mClient.Close();
        }

        /// <summary>
        /// Logs current socket status for diagnostic reasons.
        /// </summary>
        public void PrintSocket()
        {
            // The first value printed is the local endpoint and the second is the remote
            // (destination) endpoint.
            Console.WriteLine("  Local IP:Port:LSendBuffer Tx={0}:{1}:{2}", mClient.Client.LocalEndPoint, mClient.Client.RemoteEndPoint, mClient.Client.SendBufferSize);
        }

        private const int mSocketBufferSize = 5 * 1024 * 1024;
        private UdpClient mClient;
    }
}
