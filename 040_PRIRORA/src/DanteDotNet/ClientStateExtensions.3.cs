/*
 * Maps a client state to a trace severity level, so the more important states are traced at a
 * higher level.
 */
using SolteRen.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal static class ClientStateExtensions
    {
        public static TraceEventType ToTraceEventType(this ClientState state)
        {
            switch (state)
            {
                // Ready and Exiting map to Warning, and Running and Initializing map to
                // Information; any other state value falls through to Verbose.
                case ClientState.Ready:
                case ClientState.Exiting:
                    return TraceEventType.Warning;
                case ClientState.Running:
                case ClientState.Initializing:
                    return TraceEventType.Information;
                default:
                    return TraceEventType.Verbose;
            }
        }
    }
}
