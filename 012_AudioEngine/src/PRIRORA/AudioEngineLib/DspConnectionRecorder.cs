using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Records each DSP connection as it is made: which DSP, the local address on each network, the
    /// session and the agreed protocol, in the trace.
    /// </summary>
    internal static class DspConnectionRecorder
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("DspConnectionRecorder", SourceLevels.Information);

        public static string GetConnectionInfo(Connection connection)
        {
            string addresses = string.Join(", ", Connection.SupportedNetworkRanks
                .Select(rank => rank + " " + (connection.MyIpAddress(rank) ?? "not connected")));
            return string.Format("{0} DSP, local address {1}, session {2}, protocol {3}",
                connection.DspRedundancyRank, addresses, connection.SessionId, connection.ProtocolVersionToSend);
        }

        public static void Record(string displayName, string connectionInfo)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "Connected to {0}: {1}", displayName, connectionInfo);
        }
    }
}
