namespace MeterDataReceiverLib
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Timers;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.MeterDataReceiverLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Utils;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Provides access to the meter data receiver for processing meter data.
    /// </summary>
    public class MeterDataReceiver : Singleton<MeterDataReceiver>
    {
        /// <summary>
        /// The trace source for logging.
        /// </summary>
        private static readonly SeverityTraceSource severityTraceSource = new("MeterDataReceiver", true);

        /// <summary>
        /// The minimum value.
        /// </summary>
        private const short MinValue = 0;

        /// <summary>
        /// The stale age in ms.
        /// </summary>
        private const double StaleAgeInMs = 100;

        /// <summary>
        /// The watchdog timeout in ms.
        /// </summary>
        private const double WatchdogTimeoutInMs = 50;

        /// <summary>
        /// The queue capacity.
        /// </summary>
        private const int QueueCapacity = 8192;

        /// <summary>
        /// The meter channel cache used to maintain the current state for all channels and instruments,
        /// in case our window is not running and empty when it's instantiated and starts painting.
        /// </summary>
        private static readonly MeterChannelCache meterChannelCache = new(MinValue, 36, QueueCapacity)
            { QueueOverflow = MeterChannelQueueOverflow.Ignore };

        /// <summary>
        /// The watchdog timer to detect if the "Stubs" connection is broken.
        /// If it times out, any active stubs will be disabled in favour of the meter data.
        /// </summary>
        private Timer watchdogTimer;

        /// <summary>
        /// Timestamp for just received data (for detecting silence from Stubs).
        /// </summary>
        private long dataMonitorTimestamp;

        /// <summary>
        /// The end point to which the UDP client will be listening on
        /// </summary>
        private IPEndPoint multicastEndPoint;

        /// <summary>
        /// The end point for data received from Stubs.
        /// </summary>
        private IPEndPoint remoteEndPoint;

        private UdpClient udpClient;
        private MeterChannel meterChannel;

        /// <summary>
        /// Initialises the receiver for the given meter data channel.
        /// </summary>
        /// <param name="meterDataChannel">The meter data channel to listen on.</param>
        public void Initialise(MeterDataChannel meterDataChannel)
        {
            try
            {
                this.watchdogTimer = new Timer(WatchdogTimeoutInMs) { Enabled = false };
                this.watchdogTimer.Elapsed += this.CheckTimeout;

                // create meter channel for incoming data
                this.meterChannel = MeterChannelHelpers.LoadMeterChannel(meterChannelCache);

                // create end points for sockets
                this.remoteEndPoint = new IPEndPoint(IPAddress.Any, 0); // for receiving the metering data from stubs

                var port = meterDataChannel.ToPort();
                this.multicastEndPoint = new IPEndPoint(IPAddress.Any, port); // for receiving metering data from the Receiver

                // create socket and bind it to the listening port
                this.udpClient = new UdpClient();
                // ReuseAddress lets several processes bind the same port, so more than one display
                // can receive the same feed.
                this.udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.udpClient.Client.Bind(this.multicastEndPoint);

                // start receive thread
                var thread = new Thread(this.Receive) { IsBackground = true, Name = "Meter Data Receiver Receive Thread" };
                thread.Start();
                ThreadUtil.RegisterThread(thread);
            }

            catch (Exception e)
            {
                severityTraceSource.TraceEvent(TraceEventType.Error, 0, "Could not initialise with {0}", e);
            }
        }

        /// <summary>
        /// Runs on a timer thread every 50 ms. Silence longer than StaleAgeInMs (100 ms) stops the
        /// timer and disables stubs. The next valid packet restarts the timer.
        /// </summary>
        private void CheckTimeout(object source, ElapsedEventArgs e)
        {
            // Stopwatch ticks are converted to ms. At a frequency of 10,000,000, a 1,500,000-tick
            // gap gives 150 ms, which counts as stale.
            var timeSinceLastUpdateInMs =
                (float)((Stopwatch.GetTimestamp() - this.dataMonitorTimestamp) * 1000) /
                Stopwatch.Frequency;
            if (timeSinceLastUpdateInMs > StaleAgeInMs)
            {
                this.watchdogTimer.Enabled = false;
                this.meterChannel.DisableStubs();
            }
        }

        /// <summary>
        /// Thread to monitor the receiving socket
        /// </summary>
        private void Receive()
        {
            // The thread is also registered from Initialise after Start, so this call runs on the
            // receive thread itself.
            ThreadUtil.RegisterThread();

            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    // wait for new data to arrive
                    var receivedData = this.udpClient.Receive(ref this.remoteEndPoint);
                    this.UpdateMeterChannel(receivedData);
                }

                catch (Exception e)
                {
                    severityTraceSource.TraceEvent(TraceEventType.Error, 0, "Exception when receiving: {0}", e);
                }
            }
        }

        /// <summary>
        /// Updates the meter channel with the meter data.
        /// </summary>
        /// <param name="meterData">
        /// The meter data received from the source.
        /// </param>
        private void UpdateMeterChannel(byte[] meterData)
        {
            // The 16-byte header holds layer at offset 0 and the start and end track ids at
            // offsets 8 and 12. Bytes 4 to 7 are not read. Floats follow from offset 16.
            if (meterData.Length < 16)
            {
                return; // not valid data
            }

            var layer = BitConverter.ToInt32(meterData, 0);
            var startTrackId = BitConverter.ToInt32(meterData, 8);
            var endTrackId = BitConverter.ToInt32(meterData, 12);

            // The layer is later cast to short, so values outside the short range are dropped
            // rather than wrapped.
            if (layer < short.MinValue || layer > short.MaxValue)
            {
                return; // not valid data
            }

            // Example: a 28-byte packet carries (28-16)/4 = 3 floats, which is enough for tracks
            // 5..7.
            var valueCount = (meterData.Length - 16) / 4;
            // The long cast stops endTrackId - startTrackId from overflowing. The range must fit
            // in the payload, so every read below stays within the array.
            if (startTrackId < 0 || endTrackId < startTrackId || (long)endTrackId - startTrackId >= valueCount)
            {
                return; // not valid data
            }

            for (var i = startTrackId; i <= endTrackId; i++)
            {
                var value = BitConverter.ToSingle(meterData, 16 + ((i - startTrackId) * 4));
                this.meterChannel.SetInstrumentValueLinear((short)layer, i, value);
            }

            // The timestamp is refreshed only after a valid packet, so malformed data does not
            // keep the watchdog alive.
            this.dataMonitorTimestamp = Stopwatch.GetTimestamp();
            if (this.watchdogTimer.Enabled == false)
            {
                this.watchdogTimer.Enabled = true;
            }
        }
    }
}
