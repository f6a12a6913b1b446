/*
 * Receives meter updates as UDP datagrams on the port chosen by the channel and writes them into
 * two shared meter value caches, one for the Dsp-domain profile and one for the Daw-domain
 * profile. Init registers the caches and creates one watchdog per cache. It then binds the socket
 * and, only after that, starts a background thread that loops on Receive and hands each datagram
 * to SaveReference. SaveReference reads a 20-byte header, checks that the value range fits the
 * datagram, updates one meter per index and signals that cache's watchdog. The caches can be
 * looked up by domain, and a registered Show command prints the receiver's state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.MeterDataServices;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataReceiverLib
{
    public class MeterDataReceiver : Singleton<MeterDataReceiver>
    {
        readonly static SeverityTraceSource trace = new SeverityTraceSource("MeterDataReceiver", SourceLevels.Warning);

        public MeterDataReceiver() { }

        /// <summary>
        /// Meter count and window for the Dsp-domain profile stored in daw_profile, which feeds
        /// m_dspMeterValues and the FLOAT_VALUES messages.
        /// </summary>
        const short DSP_METER_COUNT = 52;
        const int DSP_FILTER_WINDOW_MS = 8192;
        /// <summary>
        /// Meter count and window for the Daw-domain profile stored in dsp_profile, which feeds
        /// m_accessBankMeterValues and the DAWNOTIFICATIONVALUES messages.
        /// </summary>
        const short DAW_METER_COUNT = 1;
        const int DAW_FILTER_WINDOW_MS = 320;

        // The window sizes (in milliseconds) for the inbound filter PeakHoldAndSmoothing objects
        internal readonly static MeteringProfile daw_profile = new MeteringProfile(MeterDomain.Dsp, DSP_METER_COUNT, DSP_FILTER_WINDOW_MS, 1) { SignalFormat = SignalFormat.Linear };
        /// <summary>
        /// Its signal format is NumberOfLitSegments because its values arrive as single bytes,
        /// while the other profile is Linear and receives 4-byte floats.
        /// </summary>
        internal readonly static MeteringProfile dsp_profile = new MeteringProfile(MeterDomain.Daw, DAW_METER_COUNT, DAW_FILTER_WINDOW_MS, 1) { SignalFormat = SignalFormat.NumberOfLitSegments };

        /// <summary>
        /// Initialises the receiver on the channel and registers the program's metering profiles:
        /// the receiver's own DSP and DAW profiles are registered by Init(channel), any other
        /// profile here, each kept for GetMeterValuesCache.
        /// </summary>
        public void Init(MeterDataChannel channel, IEnumerable<MeteringProfile> meteringProfiles)
        {
            foreach (var meteringProfile in meteringProfiles)
            {
                // The receiver's own two profiles are skipped here because Init(channel) registers
                // them itself; a caller's profile with the same DomainId as either of them is
                // overwritten when Init(channel) runs next.
                if (meteringProfile != daw_profile && meteringProfile != dsp_profile)
                {
                    m_meterValuesCaches[meteringProfile.DomainId] = MeterSlots.RegisterMetering(meteringProfile);
                }
            }
            Init(channel);
        }

        /// <summary>The cache registered for the domain, or null when none was.</summary>
        public MeterValuesCache GetMeterValuesCache(MeterDomain meterDomain)
        {
            // Before any Init, the dictionary is empty, so every domain yields null.
            return m_meterValuesCaches.TryGetValue(meterDomain, out var meterValuesCache) ? meterValuesCache : null;
        }

        public void Init(MeterDataChannel channel)
        {
            // Set first so that Show can report the channel even when a later step throws.
            container = channel;

            // Any failure here is traced, and a socket that was not bound is closed. Fields set
            // before the failure stay set and later ones stay null, which Show reports as NULL.
            try
            {
                // Get shared Meter Value Collections
                m_dspMeterValues = MeterSlots.RegisterMetering(daw_profile);
                m_accessBankMeterValues = MeterSlots.RegisterMetering(dsp_profile);
                m_meterValuesCaches[daw_profile.DomainId] = m_dspMeterValues;
                m_meterValuesCaches[dsp_profile.DomainId] = m_accessBankMeterValues;

                // The watchdogs are created after the caches because each one holds the cache it
                // resets.
                _dspWatchdog = new MeterDataReceiverWatchdog(Watchdog_TIMEOUT_MS, m_dspMeterValues, "DSP");
                _dawWatchdog = new MeterDataReceiverWatchdog(Watchdog_TIMEOUT_MS, m_accessBankMeterValues, "DAW");

                // Create UDP endpoint for receiving meter data.
                m_remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // A channel without a port case gives -1 here, and this constructor then throws
                // into the catch below.
                m_localEndPoint = new IPEndPoint(IPAddress.Any, container.UdpPortNumber());
                m_udpClient = new UdpClient();

                // A 128 KiB receive buffer (131072 bytes) holds bursts of datagrams while the
                // receive thread is busy updating meters.
                m_udpClient.Client.ReceiveBufferSize = BUFFER_SIZE;
                // ReuseAddress has to be set before Bind to take effect; it lets the port be bound
                // even when another socket on the same machine has already bound it.
                m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_udpClient.Client.Bind(m_localEndPoint);

                // The thread is started only after Bind, so its first Receive runs on a bound
                // socket; as a background thread it does not keep the process alive.
                Thread thread = new Thread(new ThreadStart(ProcessMeterDataPackets))
                {
                    IsBackground = true,
                    Name = "Meter Data Receiver Receive Thread"
                };
                ThreadManager.Add(thread);
                thread.Start();

                // Inform the Meter Data Distributor that we are ready to receive data
                m_meterDataClient = new MeterDataDistributorServiceClient();
                // The distributor is contacted only once the socket is listening, so data sent in
                // response has somewhere to land.
                m_meterDataClient.ConnectToServiceIfNotConnected();

                // Setup RPC
                SetupCommands();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Could not initialise with {0}", ex);
                // Only a socket that never got bound is closed; once Bind has succeeded, the
                // socket and the started thread are left in place.
                if (m_udpClient != null && m_udpClient.Client != null && !m_udpClient.Client.IsBound)
                {
                    m_udpClient.Close();
                }
            }
        }

        void ProcessMeterDataPackets()
        {
            ThreadManager.Add((string)null);   // We're not interested in telling Thread Manager when we're running
            // Receive blocks, so the shutdown flag is checked again only after a datagram arrives
            // or Receive throws.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // Process the next package.
                    byte[] receiveBytes = m_udpClient.Receive(ref m_remoteEndPoint);
                    // Receive also overwrote m_remoteEndPoint with the sender's address, which
                    // Show prints.
                    SaveReference(receiveBytes);
                }
                catch (Exception ex)
                {
                    // Any exception, from the socket or from decoding, is traced, and the loop
                    // keeps running so one bad datagram does not stop reception.
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Decodes one datagram and updates meters in the matching cache. Datagrams that are
        /// shorter than the header, have an unknown type or carry a range that does not fit are
        /// dropped without signalling any watchdog.
        /// </summary>
        void SaveReference(byte[] nameToken)
        {
            // Ignore meter updates which don't contain at least the header
            if (nameToken.Length < UDP_NAMESMAP_HEADER_SIZE)
            {
                return;
            }

            // Read the message type, the Header must be kept up to date
            // with the sender in PRIRORAMeteringLib\UDPNamesMapService.cpp
            int messageType = BitConverter.ToInt32(nameToken, MESSAGE_TYPE_BYTE_INDEX);
            // BitConverter reads in the machine's byte order, which the sender has to share. Bytes
            // 8 to 11 of the header are not read.
            int nameMapID = BitConverter.ToInt32(nameToken, NAMES_ID_BYTE_INDEX);
            int nameStartIndex = BitConverter.ToInt32(nameToken, NAME_START_BYTE_INDEX);
            int nameEndIndex = BitConverter.ToInt32(nameToken, NAME_END_BYTE_INDEX);

            // The incoming packet is a byte array - decode into appropriate map type
            switch (messageType)
            {
                // Example: start 3, end 5 needs 3 × 4 = 12 value bytes, so a datagram of at least
                // 32 bytes; meter 4 is read from offset 20 + (4 − 3) × 4 = 24.
                case (int)UDP_METER_MESSAGE_TYPES.FLOAT_VALUES:

                    if (!ValueRangeFitsPacket(nameToken, nameStartIndex, nameEndIndex, UDP_NAMESMAP_VALUE_SIZE))
                    {
                        return;
                    }

                    var engine = m_dspMeterValues;
                    for (int count = nameStartIndex; count <= nameEndIndex; count++)
                    {
                        float value = BitConverter.ToSingle(nameToken, UDP_NAMESMAP_HEADER_SIZE + (count - nameStartIndex) * UDP_NAMESMAP_VALUE_SIZE);

                        // nameMapID is cast to short, so only its low 16 bits select the meter
                        // map.
                        engine.UpdateMeter((short) nameMapID, count, value, null, null, Singleton<MeterSettings>.Instance.PeakHoldDuration, Singleton<MeterSettings>.Instance.OverloadHoldDuration);
                    }

                    // Signal that we are running OK
                    _dspWatchdog.MeterDataReceived();
                    break;

                // Example: start 0, end 1 needs 2 × 3 = 6 bytes after the header, so at least 26
                // bytes; meter 1 takes its level, peak and overload from bytes 23, 24 and 25.
                case (int)UDP_METER_MESSAGE_TYPES.DAWNOTIFICATIONVALUES:

                    if (!ValueRangeFitsPacket(nameToken, nameStartIndex, nameEndIndex, 3))
                    {
                        return;
                    }

                    for (int count = nameStartIndex; count <= nameEndIndex; count++)
                    {
                        var meterValuesCache = m_accessBankMeterValues;

                        // NOTE: The byte sizes must match up with UDP_DAW_STRUCT - currently 20 bytes for the UDP header, 3 bytes per DAW meter
                        // The DAW meter values are in three distinct chunks to keep it human readable, even if takes a little more code to iterate with the count
                        int meterValueOffset = (count - nameStartIndex)*3; // 3 uint8s

                        var signalLevel = nameToken[UDP_NAMESMAP_HEADER_SIZE + meterValueOffset + 0];
                        var peak = nameToken[UDP_NAMESMAP_HEADER_SIZE + meterValueOffset + 1];
                        // Only a byte of exactly 1 means overload; any other value counts as no
                        // overload.
                        var overload = nameToken[UDP_NAMESMAP_HEADER_SIZE + meterValueOffset + 2] == 1;
                        meterValuesCache.UpdateMeter((short)nameMapID, count, signalLevel, peak, overload, Singleton<MeterSettings>.Instance.PeakHoldDuration, Singleton<MeterSettings>.Instance.OverloadHoldDuration);
                    }

                    _dawWatchdog.MeterDataReceived();
                    break;

                default:    
                    break;
            }
        }

        /// <summary>
        /// True when the inclusive range startIndex..endIndex is non-empty and valueSize bytes per
        /// index fit after the header. A negative start or a reversed range is rejected.
        /// </summary>
        private static bool ValueRangeFitsPacket(byte[] packet, int startIndex, int endIndex, int valueSize)
        {
            if (startIndex < 0 || endIndex < startIndex)
            {
                return false;
            }
            // Done in long so a range such as 0..int.MaxValue, which is 2^31 values, cannot
            // overflow and wrap to a small size that would pass the check.
            long valueCount = (long)endIndex - startIndex + 1;
            // Example: a 32-byte packet leaves 12 bytes, so range 3..5 at 4 bytes fits (12 ≤ 12)
            // while 3..6 does not (16 > 12).
            return valueCount * valueSize <= (long)packet.Length - UDP_NAMESMAP_HEADER_SIZE;
        }

        /// <summary>
        /// Adds a MeterDataReceiver level with a Show command to the shared command interpreter; it
        /// runs as the last step of Init, so a failed Init leaves no command registered.
        /// </summary>
        void SetupCommands()
        {
            CmdLevel level = new CmdLevel("MeterDataReceiver", "Meter Data Receiver Diagnostics");
            Interp.Instance.AddCmd(level);
            level.AddCmd(new Cmd("Show", "Show all info on the Meter Data Receiver", Show));
        }

        /// <summary>
        /// Handler for the Show command; it prints a heading and indents the details by two spaces.
        /// </summary>
        void Show()
        {
            Console.WriteLine("MeterDataReceiver Info:");
            Show("  ");
        }
        
        /// <summary>
        /// Each part may be null after a failed Init and is printed as NULL, so it can be called at
        /// any time.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine(string.Format("{0}Channel: {1}", preamble, container));

            // A TimeSinceLastReveiveMs of 0 is shown as "Never!".
            Console.WriteLine(preamble + "Last received DAW meter data: " + (_dawWatchdog == null ? "NULL" : _dawWatchdog.TimeSinceLastReveiveMs == 0 ? "Never!" : _dawWatchdog.TimeSinceLastReveiveMs.ToString() + "ms ago"));
            Console.WriteLine(preamble + "Last received DSP meter data: " + (_dspWatchdog == null ? "NULL" : _dspWatchdog.TimeSinceLastReveiveMs == 0 ? "Never!" : _dspWatchdog.TimeSinceLastReveiveMs.ToString() + "ms ago"));

            Console.WriteLine(preamble + "Endpoint: " + (m_localEndPoint == null ? "NULL" : m_localEndPoint.ToString()));
            Console.WriteLine(preamble + "Remote Sender Endpoint: " + (m_remoteEndPoint == null ? "NULL" : m_remoteEndPoint.ToString()));

            Console.WriteLine(preamble + "UDP Client:");
            UdpClientHelpers.Show(m_udpClient, preamble + "  ");

            Console.WriteLine(preamble + "Meter Data Distributor Client (used to subscribe for meter data):");
            if (m_meterDataClient == null)
            {
                Console.WriteLine(preamble + "  Meter Data Distributor Client is NULL!");
            }
            else
            {
                m_meterDataClient.Show(preamble + "  ");
            }

            Console.WriteLine(preamble + "DAW Meter Values Cache:");
            if (m_accessBankMeterValues == null)
            {
                Console.WriteLine(preamble + "  DAW Meter Values Cache is NULL!");
            }
            else
            {
                m_accessBankMeterValues.Show(preamble + "  ");
            }

            Console.WriteLine(preamble + "DSP Meter Values Cache:");
            if (m_dspMeterValues == null)
            {
                Console.WriteLine(preamble + "  DSP Meter Values Cache is NULL!");
            }
            else
            {
                m_dspMeterValues.Show(preamble + "  ");
            }
        }

        /// <summary>
        /// Header layout: message type at byte 0, map id at byte 4, first meter index at byte 12
        /// and last meter index (inclusive) at byte 16, with values from byte 20 on.
        /// </summary>
        const int UDP_NAMESMAP_HEADER_SIZE = 20;
        const int UDP_NAMESMAP_VALUE_SIZE = 4;
        const int MESSAGE_TYPE_BYTE_INDEX = 0;
        const int NAMES_ID_BYTE_INDEX = 4;
        const int NAME_START_BYTE_INDEX = 12;
        const int NAME_END_BYTE_INDEX = 16;
        
        IPEndPoint m_localEndPoint;

        UdpClient m_udpClient;

        const int BUFFER_SIZE = 131072;

        IPEndPoint m_remoteEndPoint;
        MeterValuesCache m_dspMeterValues;
        MeterValuesCache m_accessBankMeterValues;
        /// <summary>
        /// Keyed by profile DomainId and filled by both Init overloads; it is read by
        /// GetMeterValuesCache.
        /// </summary>
        readonly Dictionary<MeterDomain, MeterValuesCache> m_meterValuesCaches = new Dictionary<MeterDomain, MeterValuesCache>();
        MeterDataDistributorServiceClient m_meterDataClient;
        /// <summary>
        /// The channel given to Init; it selects the UDP port and is printed by Show.
        /// </summary>
        MeterDataChannel container;

        MeterDataReceiverWatchdog _dawWatchdog;
        MeterDataReceiverWatchdog _dspWatchdog;

        /// <summary>
        /// Timeout handed to both watchdogs, which are fed only by valid packets of their own
        /// message type.
        /// </summary>
        const double Watchdog_TIMEOUT_MS = 500.0;
    }

    /// <summary>
    /// Watchdog whose reset clears the single cache it was constructed with; Init pairs one with
    /// the DSP cache and one with the DAW cache.
    /// </summary>
    public class MeterDataReceiverWatchdog : MeterDataWatchdog
    {
        readonly MeterValuesCache _meterValuesCache;

        public MeterDataReceiverWatchdog(double watchdogTimeoutMs, MeterValuesCache meterValuesCache, string diagName) : base(watchdogTimeoutMs, diagName)
        {
            _meterValuesCache = meterValuesCache;
        }

        protected override void ResetMeterValues()
        {
            // Clears the whole cache, not only the meters named in recent packets.
            _meterValuesCache.Reset();
        }
    }
}
