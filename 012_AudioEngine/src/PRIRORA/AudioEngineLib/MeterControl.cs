/*
 * Switches meter output from a connection on or off. EnableTxToMyIpAddr stores the requested
 * state, and ResendMessages replays the stored state; both run ApplyState under one lock.
 * ApplyState always sends disable-all first. When the state is on, it asks for meter output to
 * this PC's primary address on the aux meter port. If redundant DSP networks are supported, it
 * also asks for output to the secondary address on the next port up.
 */
using System.Diagnostics;
using System.Net;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib {
    /// <summary>
    /// Controls metering for blocks and block helpers that support makeable meters
    /// </summary>
    public class MeterControl
    {
        private const int c_meterMakeTxCode = 210;
        private const int c_meterDisableAllTxCode = 212;
        /// <summary>
        /// The primary network uses this port, and the secondary uses this value plus one, 15851.
        /// </summary>
        private const int c_dspAuxMeterPort = 15850;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AudioEngineLib.MeterControl", SourceLevels.Information);
        private readonly Connection m_connection;
        private readonly object m_lock = new object();
        /// <summary>
        /// Holds the last requested state, starting false, so that ResendMessages can reapply it.
        /// </summary>
        private bool m_enabled;

        internal MeterControl(Connection connection)
        {
            m_connection = connection;
            m_enabled = false;
        }

        // Attempts to send MeterMakeTx to an IP address, returns whether this happened
        private bool SendMeterMake(string ipAddr, int port)
        {
            // A null, empty or unparsable address sends nothing and returns false, which also
            // keeps that address out of the trace line.
            if (string.IsNullOrEmpty(ipAddr)) return false;
            if (!IPAddress.TryParse(ipAddr, out var ip)) return false;

            byte[] ipBytes = ip.GetAddressBytes();

            TxMessage msg = TxMessage.Allocate(c_meterMakeTxCode, 128);
            // The payload is the first four address bytes in order, followed by the port as an
            // unsigned 16-bit value.
            msg.AddByte(ipBytes[0]);
            msg.AddByte(ipBytes[1]);
            msg.AddByte(ipBytes[2]);
            msg.AddByte(ipBytes[3]);
            msg.AddUInt16((ushort)port);

            m_connection.SendMessage(msg, false);

            return true;
        }

        // Sends MeterDisableAllTx
        private void SendMeterDisableAll()
        {
            TxMessage msg = TxMessage.Allocate(c_meterDisableAllTxCode, 128);
            m_connection.SendMessage(msg, false);

            s_trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Attempted to send MeterDisableAllTx to {0}.",
                m_connection.DisplayName);
        }

        // Applies state changes, resending messages as necessary
        private void ApplyState(bool state)
        {
            // Disable-all goes out on every call, so a false state only disables, and a true state
            // re-enables from a cleared start.
            SendMeterDisableAll();

            if (state)
            {
                string ipAddrR0 = m_connection.MyIpAddress(NetworkTypes.Redundancy.NetworkRank.Primary);
                bool r0Sent = SendMeterMake(ipAddrR0, c_dspAuxMeterPort);

                string ipAddrR1 = null;
                bool r1Sent = false;
                if (Options.Options.SupportsRedundantNetworksForDsp)
                {
                    ipAddrR1 = m_connection.MyIpAddress(NetworkTypes.Redundancy.NetworkRank.Secondary);
                    r1Sent = SendMeterMake(ipAddrR1, c_dspAuxMeterPort + 1);
                }

                // The trace is written only if at least one request went out. Each address appears
                // only when its own send returned true; for example, a send on the secondary
                // network alone produces just its address with port 15851.
                if (r0Sent || r1Sent)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Attempted to send MeterEnableTx to {0} requesting TX to{1}{2}.",
                        m_connection.DisplayName,
                        r0Sent ? " \"" + ipAddrR0 + ":" + c_dspAuxMeterPort.ToString() + "\"" : string.Empty,
                        r1Sent ? " \"" + ipAddrR1 + ":" + (c_dspAuxMeterPort + 1).ToString() + "\"" : string.Empty
                    );
                }
            }
        }

        /// <summary>
        /// Set whether the output should be metered to the IP address of this PC or not
        /// </summary>
        /// <param name="state">state to set</param>
        public void EnableTxToMyIpAddr(bool state){
            // Storing and applying the state under one lock keeps m_enabled matched to the last
            // messages sent, even when calls run concurrently.
            lock (m_lock)
            {
                m_enabled = state;

                ApplyState(m_enabled);
            }
        }

        /// <summary>
        /// Resend any required messages to the connection
        /// </summary>
        public void ResendMessages()
        {
            lock (m_lock)
            {
                // If output was never enabled, this sends only disable-all.
                ApplyState(m_enabled);
            }
        }
    }
}
