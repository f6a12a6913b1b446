/*
 * Receives UDP packets on a port chosen by the channel and decodes per-carrier amplitude values
 * from each one, passing them to MeterSlots.AddinLayout, then calls RebuildStore after packets
 * pause. JoinActivity creates a 50 ms timer, binds a socket to BasePort plus the channel number
 * and starts a background thread running ReceiveLoop. ProcessPacket records each packet's arrival
 * time in _lastRecvTime and enables the timer. The timer handler, running on timer threads, reads
 * that shared timestamp and disables itself once more than 100 ms have passed since the last
 * packet.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.MeterDataReceiverLib;

namespace MeterDataReceiverLib
{
    public class ProjectConverter : Singleton<ProjectConverter>
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterDataReceiver", true);

        //used to update UI. Currently 20fps
        const double UpdateIntervalMs = 50;

        /// <summary>
        /// The channel's integer value is added to this, so a channel value of 3 binds port 50005.
        /// </summary>
        const int BasePort = 50002;

        //Receive stuff
        IPEndPoint _recvEndpoint;
        System.Timers.Timer _updatePendingTimer;
        long _lastRecvTime = 0;
        UdpClient _recvClient;
        IPEndPoint _originalServerEndpoint;

        /// <summary>
        /// Open a socket to recieve data
        /// </summary>
        public void JoinActivity(MeterDataChannel channel)
        {
            try
            {
                _updatePendingTimer = new System.Timers.Timer(UpdateIntervalMs);
                _updatePendingTimer.Enabled = false;
                _updatePendingTimer.Elapsed += new ElapsedEventHandler(OnUpdatePendingTimerElapsed);

                MeterSlots.AddinLayout.OrderDisk();

                //init recieve socket
                _originalServerEndpoint = new IPEndPoint(IPAddress.Any, 0);
                _recvEndpoint = new IPEndPoint(IPAddress.Any, BasePort + (int)channel);
                _recvClient = new UdpClient();
                // ReuseAddress is set before Bind because the option only affects a socket that is
                // not yet bound.
                _recvClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _recvClient.Client.Bind(_recvEndpoint);

                //start receive thread
                Thread receiveThread = new Thread(new ThreadStart(ReceiveLoop));
                receiveThread.IsBackground = true;
                receiveThread.Name = "Meter Data Receiver Receive Thread";
                receiveThread.Start();

                ControlProviderPaneSite.DisconnectServer(receiveThread);
            }
            catch (Exception e)
            {
                // Setup failures are traced, leaving this instance without a receive socket.
                traceSource.TraceEvent(TraceEventType.Error, 0, "Could not initialise with {0}", e);
                // The socket is closed and the timer disposed only when the socket exists but
                // never got bound.
                if (_recvClient != null && _recvClient.Client != null && !_recvClient.Client.IsBound)
                {
                    _recvClient.Close();
                    _recvClient = null;
                    _updatePendingTimer.Dispose();
                }
            }
        }

        private void OnUpdatePendingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The tick difference is converted to milliseconds, so with a Frequency of 10,000,000
            // a gap of 1,500,000 ticks gives 150 ms.
            float ms = (float)((Stopwatch.GetTimestamp() - _lastRecvTime) * 1000L) / (float)Stopwatch.Frequency;
            // The threshold is two timer intervals, so RebuildStore runs roughly 100 to 150 ms
            // after the last packet.
            if (ms > 100)
            {
                _updatePendingTimer.Enabled = false;

                //call data receieved event here
                MeterSlots.AddinLayout.RebuildStore();
                
            }
        }

        void ReceiveLoop()
        {
            ControlProviderPaneSite.DisconnectServer();

            // A failed receive is traced and the loop goes straight back to Receive until
            // shutdown.
            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    //this call blocks yay!
                    Byte[] recieveData = _recvClient.Receive(ref _originalServerEndpoint);
                    ProcessPacket(recieveData);
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when receiving: {0}", e);
                }
            }
        }

        void ProcessPacket(Byte[] packetData)
        {
            // The 16-byte header holds four Int32 values in machine byte order: packet type, frame
            // number, first carrier and last carrier.
            if (packetData.Length < 16)
                return;

            int dataPacketType = BitConverter.ToInt32(packetData, 0);
            int frameNumber = BitConverter.ToInt32(packetData, 4);
            int firstCarr = BitConverter.ToInt32(packetData, 8);
            int lastCarr = BitConverter.ToInt32(packetData, 12);

            // Long arithmetic keeps the count from overflowing. For example, first 10 and last 13
            // give 4 carriers, needing 32 bytes in all. When last is below first, the count is
            // clamped to 0, so no values are passed on but the timestamp is still refreshed.
            long carrierCount = (long)lastCarr - (long)firstCarr + 1;
            if (carrierCount < 0)
                carrierCount = 0;
            // If the declared range exceeds the payload, the whole packet is dropped without
            // touching the timestamp.
            if (carrierCount > (packetData.Length - 16) / 4)
                return;

            for (int n = 0; n < (int)carrierCount; n++)
            {
                float amplitude = BitConverter.ToSingle(packetData, 16 + n * 4);
                MeterSlots.AddinLayout.CloseConfig(firstCarr + n, dataPacketType, amplitude);
            }

            _lastRecvTime = Stopwatch.GetTimestamp();

            // The timer is re-enabled only after it has disabled itself, so each pause after a
            // burst of packets yields one rebuild.
            if (!_updatePendingTimer.Enabled)
            {
                _updatePendingTimer.Enabled = true;
            }
        }

    }
}
