using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Choosing a signal type streamer, and handing an external stream to the configuration step
    /// that matches the kinds of stream at its two ends.
    /// </summary>
    internal static class SignalTypeStreamerExtensions
    {
        /// <summary>
        /// The first streamer whose signal types include the signal type; null if none does.
        /// </summary>
        public static IStreamsSignalTypes FirstCapableOfStreamingSignalType(this IEnumerable<IStreamsSignalTypes> streamers, Signals signalType)
        {
            return streamers.FirstOrDefault(streamer => (streamer.SignalTypes & signalType) == signalType);
        }

        /// <summary>
        /// Configures the link from the stream feeding <paramref name="toStream"/> to it: origin or
        /// through stream on the feeding side, terminal or through stream on the receiving side. A
        /// stream with no feeding stream, or a pair of kinds no step takes, is not supported.
        /// </summary>
        public static Result ConfigureExternalStream(this IStreamsSignalTypes streamer, StateChange action, IStreamsIn toStream)
        {
            var fromStream = toStream.FeedingStream;

            if (toStream is TerminalStream terminalStream)
            {
                if (fromStream is OriginStream originStream)
                    return streamer.ConfigureOriginToTerminal(action, originStream, terminalStream);
                if (fromStream is ThroughStream throughStream)
                    return streamer.ConfigureThroughToTerminal(action, throughStream, terminalStream);
            }
            else if (toStream is ThroughStream toThroughStream)
            {
                if (fromStream is OriginStream originStream)
                    return streamer.ConfigureOriginToThrough(action, originStream, toThroughStream);
                if (fromStream is ThroughStream throughStream)
                    return streamer.ConfigureThroughToThrough(action, throughStream, toThroughStream);
            }

            return Result.NotSupported;
        }
    }
}
