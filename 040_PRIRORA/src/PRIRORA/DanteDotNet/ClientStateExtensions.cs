/*
 * Maps a ClientState to the trace level used to report it.
 */
using System.Diagnostics;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet
{
    internal static class ClientStateExtensions
    {
        public static TraceEventType ToTraceEventType(
            this ClientState state)
        {
            switch (state)
            {
                // The two states that are not connected are raised to Warning.
                case ClientState.Disconnected:
                case ClientState.Connecting:
                    return TraceEventType.Warning;
                case ClientState.Connected:
                case ClientState.ReconnectPending:
                    return TraceEventType.Information;
                // Any other ClientState value is traced only at Verbose.
                default:
                    return TraceEventType.Verbose;
            }
        }
    }
}
