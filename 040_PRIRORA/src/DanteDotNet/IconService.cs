/*
 * Maps a connection-monitoring client state to a trace severity, so callers can log each state
 * change at a fitting level.
 */
using System.Diagnostics;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet
{
    internal static class IconService
    {
        public static TraceEventType ProcessIcon(this ClientState state)
        {
            switch (state)
            {
                case ClientState.OS_AVAILABLE:
                case ClientState.OS_UNAVAILABLE:
                    return TraceEventType.Warning;
                case ClientState.PIPE_CONNECTING:
                case ClientState.PIPE_CONNECTED:
                    return TraceEventType.Information;
                // Any state not named above falls through to Verbose.
                default:
                    return TraceEventType.Verbose;
            }
        }
    }
}
