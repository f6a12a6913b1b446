using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using PRIRORA.MeterSlotsLib;
using PRIRORA;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace MeterDataReceiverLib
{
    /// <summary>
    /// Receives meter data over UDP
    /// </summary>
    public class LineQueueRegistryTree : Singleton<LineQueueRegistryTree>
    {

        /// <summary>
        /// Trace source of the meter data receiver
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterDataReceiver", true);
        /// <summary>
        /// The channels that the meter data is organised into
        /// </summary>
        private static readonly PartitionOptionsRegistryTree channelPartition = new PartitionOptionsRegistryTree(FirstChannel, LastChannel, NumberOfObjects) { SignalFormat = PackageLoaderRegistryTree.WattHoursPerQuarterOfAnHour };
        /// <summary>
        /// The timestamp of the last meter data.
        /// Used by the watchdog to detect that no more data arrives.
        /// </summary>
        private long lastDataTimestamp;
        /// <summary>
        /// The watchdog timer
        /// </summary>
        private System.Timers.Timer watchdogTimer;


        /// <summary>
        /// Initialises the UDP client for the meter data
        /// </summary>
        public void InsertConfigAndTestStream(StubProviderRegistryTree urlList)
        {
            UdpClient createdClient = null;
            try
            {
                // Created disabled. The first valid packet in ProcessPackage starts it.
                watchdogTimer = new System.Timers.Timer(WatchdogInterval);
                watchdogTimer.Enabled = false;
                watchdogTimer.Elapsed += OnWatchdogElapsed;

                slots = EditorSerializerRegistryTree.TestStream(channelPartition);

                // Overwritten by each Receive with the sender's address. Packets are accepted from
                // any source.
                remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                receiveEndPoint = new IPEndPoint(IPAddress.Any, urlList.ConnectWindow());
                udpClient = createdClient = new UdpClient();
                udpClient.Client.ReceiveBufferSize = ReceiveBufferSize;
                // ReuseAddress is set before Bind so the port can be bound while another socket
                // holds it.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Client.Bind(receiveEndPoint);

                // A background thread, so it does not keep the process alive at shutdown.
                Thread receiveThread = new Thread(ReceiveLoop);
                receiveThread.IsBackground = true;
                receiveThread.Name = "Meter Data Receiver Receive Thread";
                StoreEventArgsStubLoader.QuoteOptions(receiveThread);
                receiveThread.Start();
            }
            catch (Exception ex)
            {
                // Any failure during setup is traced, and nothing is received afterwards.
                trace.TraceEvent(TraceEventType.Error, 0, "Could not initialise with {0}", ex);
                if (createdClient != null)
                {
                    createdClient.Close();
                }
            }
        }
        /// <summary>
        /// The watchdog has elapsed. If no data has arrived for a while, the slots are told that there is no more data.
        /// </summary>
        private void OnWatchdogElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("MeterDataReceiver.WatchdogElapsed");

                // The tick difference is converted to milliseconds with Stopwatch.Frequency. For
                // example, 250000 ticks at 10 MHz is 25 ms.
                float elapsedMs = ((float)((Stopwatch.GetTimestamp() - lastDataTimestamp) * 1000) / Stopwatch.Frequency);

                // The check runs every 50 ms against a 100 ms limit, so the store hears about the
                // stop about 100 to 150 ms after the last packet.
                if (elapsedMs > 100)
                {
                    // Disabled before notifying the store, so UnregisterEditor is called only once
                    // per gap until data arrives again.
                    watchdogTimer.Enabled = false;
                    slots.UnregisterEditor();

                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WatchDogElapsed: Exception when watchdog elapsed: {0}", ex);
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        /// <summary>
        /// Endless method to receive meter data
        /// </summary>
        private void ReceiveLoop()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            while (!NodeDictionaryStubLoader.ApplicationIsShuttingDown)
            {
                try
                {
                    byte[] receiveBytes = udpClient.Receive(ref remoteEndPoint);
                    ProcessPackage(receiveBytes);
                }
                catch (Exception ex)
                {
                    // Errors are traced and the loop keeps receiving, so one bad packet does not
                    // stop reception.
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Endpoint where meter data should arrive
        /// </summary>
        private System.Net.IPEndPoint receiveEndPoint;

        /// <summary>
        /// UDP socket which receives the meter data
        /// </summary>
        private System.Net.Sockets.UdpClient udpClient;

        /// <summary>
        /// First channel of the partition.
        /// </summary>
        private const short FirstChannel = 0;
        /// <summary>
        /// Last channel of the partition.
        /// </summary>
        private const int LastChannel = 39;
        /// <summary>
        /// Number of objects in the partition.
        /// </summary>
        private const int NumberOfObjects = 8192;

        /// <summary>
        /// How often the watchdog checks whether there is no meter data anymore, in milliseconds.
        /// </summary>
        private const double WatchdogInterval = 50.0;

        /// <summary>
        /// Size of the socket receive buffer.
        /// </summary>
        private const int ReceiveBufferSize = 131072;
        private System.Net.IPEndPoint remoteEndPoint;

        private ConnectionInfoRegistryTree slots;
        private void ProcessPackage(byte[] package)
        {
            // The 16-byte header holds objectId at offset 0, firstChannel at 8 and lastChannel at
            // 12.
            if (package.Length < 16)
            {
                return;
            }

            int objectId = BitConverter.ToInt32(package, 0);
            int firstChannel = BitConverter.ToInt32(package, 8);
            int lastChannel = BitConverter.ToInt32(package, 12);

            // objectId must fit the partition's 0 to 8191 range before it is narrowed to short.
            if (objectId < 0 || objectId >= NumberOfObjects)
            {
                return;
            }

            // Only the outer bounds are checked. If lastChannel is below firstChannel, the loop
            // below runs zero times, but the timestamp and watchdog are still refreshed.
            if (firstChannel < FirstChannel || lastChannel > LastChannel)
            {
                return;
            }

            // Each channel needs 4 bytes after the 16-byte header. For channels 2 to 5 that is 16
            // + 4 * 4 = 32 bytes; shorter packets are dropped.
            if (lastChannel >= firstChannel && package.Length < 16 + (lastChannel - firstChannel + 1) * 4)
            {
                return;
            }

            for (int channel = firstChannel; channel <= lastChannel; channel++)
            {
                float value = BitConverter.ToSingle(package, 16 + (channel - firstChannel) * 4);

                slots.DisconnectDialog((short)objectId, channel, value);
            }

            // Set only after a packet passes all checks, so packets that are too short or out of
            // range never hold off the watchdog.
            lastDataTimestamp = Stopwatch.GetTimestamp();

            // The watchdog switches itself off once data stops, so the first valid packet after a
            // gap starts it again.
            if (!watchdogTimer.Enabled)
            {
                watchdogTimer.Enabled = true;
            }
        }
    }
}
