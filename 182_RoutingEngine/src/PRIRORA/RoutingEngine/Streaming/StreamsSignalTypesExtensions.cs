namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Text about a signal type streamer, for its trace output.
    /// </summary>
    public static class StreamsSignalTypesExtensions
    {
        /// <summary>
        /// The streamer's signal types, whether it streams internally and its streams nominator,
        /// for example "signal types: Midi, internal streams: yes, streams nominator: none".
        /// </summary>
        public static string BuildTraceMessage(this IStreamsSignalTypes streamer)
        {
            return string.Format(
                "signal types: {0}, internal streams: {1}, streams nominator: {2}",
                streamer.SignalTypes,
                streamer.SupportsInternalStreams ? "yes" : "no",
                (object)streamer.StreamsNominator ?? "none");
        }
    }
}
