/*
 * Maps a connection-monitoring client state to the trace severity used when logging it:
 * missing-address states are warnings, primary and secondary states are informational, and any
 * other state is verbose.
 */
namespace PRIRORA.DanteDotNet
{
    using System.Diagnostics;
    using SolteRen.ConMon;

    internal static class ClientStateExtensions
    {
        public static TraceEventType ToTraceEventType(this ClientState state)
        {
            switch (state)
            {
                case ClientState.NoAddressIp4:
                case ClientState.NoAddressIp6:
                    return TraceEventType.Warning;

                case ClientState.Primary:
                case ClientState.Secondary:
                    return TraceEventType.Information;

                // Every other state, including any added to ClientState later, falls through to
                // Verbose.
                default:
                    return TraceEventType.Verbose;
            }
        }
    }
}
