/*
 * Receives meter values over UDP on a port chosen by channel, passes each value to MenuTable, and
 * calls MenuTable.SortPlugin once datagrams stop arriving. ReduceGroup has to run first: it
 * creates the sort timer, calls MenuTable.BatchBuildTemplate, binds the socket and starts a
 * background receive thread. That thread hands each datagram to ProcessMessage, which parses a
 * header and float values, records the receive time and switches the timer on. The timer fires
 * every 50 ms and sorts once more than 100 ms have passed since the last datagram. The receive
 * thread and the timer callbacks share lastReceiveTimestamp and sortTimer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Net;
using System.Net.Sockets;

namespace MeterDataReceiverLib
{
    public class MenuItemSet : Singleton<MenuItemSet>
    {

        private const int BasePort = 50002;
        private const double SortTimerInterval = 50;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MeterDataReceiver", true);
        private long lastReceiveTimestamp;
        private System.Timers.Timer sortTimer;
        private IPEndPoint localEndPoint;
        private UdpClient udpClient;
        private IPEndPoint remoteEndPoint;

        public MenuItemSet()
        {
        }

        public void ReduceGroup(MeterDataChannel channel)
        {
            try
            {
                Thread receiveThread;

                this.sortTimer = new System.Timers.Timer(SortTimerInterval) { Enabled = false };
                sortTimer.Elapsed += new ElapsedEventHandler(OnSortTimerElapsed);

                MenuTable.BatchBuildTemplate();

                remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // The port is 50002 plus the channel's numeric value, so a channel value of 3
                // gives port 50005.
                localEndPoint = new IPEndPoint(IPAddress.Any, BasePort + (int)channel);
                udpClient = new UdpClient();

                // ReuseAddress is set before Bind because the option only affects binds made after
                // it.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Client.Bind(localEndPoint);

                receiveThread = new Thread(new ThreadStart(ReceiveLoop))
                {
                    IsBackground = true,
                    Name = "Meter Data Receiver Receive Thread"
                };
                
                receiveThread.Start();
                Utils.CommandTableAspectToken.ExitXmlFile(receiveThread);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Could not initialise with {0}", ex);
            }
        }

        void OnSortTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // We call this now - after the server has stopped sending updates for a while
            float ms = (float)((Stopwatch.GetTimestamp() - lastReceiveTimestamp) * 1000L) / Stopwatch.Frequency;
            if (ms > 100)
            {
                // Disabling first stops further ticks until ProcessMessage switches the timer on
                // again at the next datagram.
                sortTimer.Enabled = false;
                MenuTable.SortPlugin();
            }
        }

        private void ReceiveLoop()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();
            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                // Exceptions are traced and the loop continues, so a failed receive does not end
                // the thread.
                try
                {
                    byte[] data = udpClient.Receive(ref remoteEndPoint);
                    ProcessMessage(data);
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving: {0}", ex);
                }
            }
        }

        private void ProcessMessage(byte[] data)
        {
            // The header is four 32-bit integers (16 bytes), and shorter datagrams are dropped.
            if (data.Length < 16)
            {
                return;
            }

            int sourceId = BitConverter.ToInt32(data, 0);
            int reserved = BitConverter.ToInt32(data, 4);
            int firstSlot = BitConverter.ToInt32(data, 8);
            int lastSlot = BitConverter.ToInt32(data, 12);

            // The count is computed in long so it cannot overflow int. With firstSlot 10 and
            // lastSlot 12 it needs 3 floats, which means at least 28 bytes. If lastSlot is below
            // firstSlot, the loop does not run.
            long slotCount = (long)lastSlot - firstSlot + 1;
            if (firstSlot < 0 || slotCount > (data.Length - 16) / 4)
            {
                return;
            }

            for (int slot = firstSlot; slot <= lastSlot; ++slot)
            {
                // With firstSlot 10, slot 12 reads bytes 24 to 27.
                float value = BitConverter.ToSingle(data, 16 + ((slot - firstSlot) * 4));

                MenuTable.UncheckRegistry(slot, sourceId, value);
            }

            /* trigger a re - sort once we've stopped receiving*/
            this.lastReceiveTimestamp = Stopwatch.GetTimestamp();
            // The quiet period is measured from the timestamp above, so the timer only needs
            // switching on once per burst.
            if (!sortTimer.Enabled)
            {
                this.sortTimer.Enabled = true;
            }
        }
    }
}
