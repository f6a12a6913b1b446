using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataManager
{
    /// <summary>Manages forwarding destination and status monitoring for the Meter Data Manager's external UDP data publications.</summary>
    internal class UdpForwarder
    {
        private UdpClient? udpClient;
        private ulong lastSentTicks;
        const int CheckIntervalSeconds = 5;   // How long (in seconds) to wait before publishing "no data being sent" message.
        const int InitialCheckDelaySeconds = 30;
        private Timer? checkTimer;  // Checks if data still being sent.
        private bool noDataLogged; // Adds hysteresis to status check logging (so as not to log every 5 seconds while we're not sending data).
        private bool dataSendingLogged; // Adds hysteresis to status check logging (so as not to log every 5 seconds while we're not sending data).
        private readonly IPEndPoint destination;

        /// <summary>Constructor for the MeterDataDataForwarder class.</summary>
        public UdpForwarder(string address, int port)
        {
            // Parse throws on an invalid address string, so the constructor fails outright for a
            // bad destination rather than logging it.
            destination = new(IPAddress.Parse(address), port);
            try
            {
                udpClient = new();
                // ReuseAddress lets several forwarders share a local port without bind conflicts.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // A socket failure here is only logged; the timer still starts and will report
                // that no data is being sent.
                udpClient.Connect(destination);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", ex);
            }
            checkTimer = new(CheckSendingCallback, this, TimeSpan.FromSeconds(InitialCheckDelaySeconds), Timeout.InfiniteTimeSpan);
        }
        private static readonly SeverityTraceSource trace = new("UdpDataForwarder", SourceLevels.Information);
        /// <summary>
        /// Shared by all forwarders, so send errors to every destination draw from one log budget.
        /// </summary>
        private static readonly HotThrottler throttler = new(0.05, 1000, 0.5);
        /// <summary>Forwards the supplied meter data bytes to the destination endpoint.</summary>
        /// <param name="data">The meter data bytes received on the local MeterDataManager meter data reception port.</param>
        public void Send(byte[] data)
        {
            try
            {
                // Copied to a local so a concurrent Close cannot null the field between the
                // check and the send.
                UdpClient? client = udpClient;
                // Sends are skipped silently when there is no connected client; the status check
                // reports the gap instead.
                if (client != null && client.Client.Connected)
                {
                    // The instance is passed as state, so SendCallback reads the client and
                    // timestamp through it.
                    client.BeginSend(data, data.Length, new AsyncCallback(SendCallback), this);
                }
            }
            catch (Exception ex)
            {
                if (!throttler.ShouldThrottle())
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", ex);
                }
            }
        }

        /// <summary>Deterministically releases the resources of this UdpDataForwarder instance.</summary>
        public void Close()
        {
            try
            {
                if (udpClient != null)
                {
                    // The field is nulled before Close so sends and callbacks that read it stop
                    // using the closing client.
                    UdpClient temp = udpClient;
                    udpClient = null;
                    temp.Close();
                }
                // Dispose stops further checks; the callback's null-conditional re-arm does
                // nothing once the field is cleared.
                Timer temp2 = checkTimer!;
                checkTimer = null;
                temp2.Dispose();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
            }
        }

        /// <summary>Writes this UdpDataForwarder instance's connection endpoint information to the console.</summary>
        public void ShowSocketState() => Console.WriteLine("{0}: connected={1}", udpClient!.Client.RemoteEndPoint, udpClient.Client.Connected);

        /// <summary>Async operation callback for the UDP Send operation.</summary>
        /// <param name="result">The result generated by the send operation.</param>
        private void SendCallback(IAsyncResult result)
        {
            try
            {
                if (result.AsyncState is UdpForwarder activeConnection)
                {
                    UdpClient? sentPackets = activeConnection.udpClient;
                    // Only a send of at least one byte counts as activity; a callback after
                    // Close finds a null client and is ignored.
                    if (sentPackets != null && sentPackets.EndSend(result) > 0)
                    {
                        activeConnection.lastSentTicks = EnvironmentEx.TickCount64;
                    }
                }
            }
            catch (Exception ex)
            {
                SocketException? socketException = ex as SocketException;
                if (!throttler.ShouldThrottle())
                {
                    if (socketException != null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", socketException.ErrorCode, ex.Message);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", ex.Message);
                    }
                }
            }
        }
        /// <summary>Checking if data still being sent.</summary>
        private void CheckSendingCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataCheckCallback");
                // With lastSentTicks still zero, the difference is the full tick count, so a
                // forwarder that never sent reports "Never sent data".
                if ((EnvironmentEx.TickCount64 - lastSentTicks) > 5000)  // Greater than 5 seconds in length since we have sent data.
                {
                    if (!noDataLogged)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: No meter data being sent to dest {destination} {(lastSentTicks == 0 ? "(Never sent data)" : $"(last sent data {EnvironmentEx.TickCount64 - lastSentTicks}ms ago)")}");
                        noDataLogged = true;
                        dataSendingLogged = false;
                    }
                }
                else if (!dataSendingLogged)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"MeterDataCheckCallback: Meter data now being sent to dest {destination} (last sent data {EnvironmentEx.TickCount64 - lastSentTicks}ms ago).");
                    dataSendingLogged = true;
                    noDataLogged = false;
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: Failed with exception {ex}");

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                try
                {
                    // Re-arming has its own handler because Change can throw once the timer has
                    // been disposed by Close.
                    checkTimer?.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: Failed to restart timer with exception {ex}");
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>Writes to the console the state of the current UdpDataForwarder object.</summary>
        /// <param name="prefix">A string prefix to be written before the output record.</param>
        public void Show(string prefix)
        {
            Console.WriteLine($"{prefix}Endpoint: {destination}");
            Console.WriteLine(prefix + "Last successful data send: " + (lastSentTicks == 0 ? "Never" : $"{EnvironmentEx.TickCount64 - lastSentTicks}ms ago"));
            Console.WriteLine(prefix + "UDP Client:");
            UdpClientHelpers.Show(udpClient, prefix + "  ");
        }
    }
}
