namespace PRIRORA.RoutingEngine.Streaming
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;

    /// <summary>
    /// Denotes a type nominates streams.
    /// </summary>
    public interface INominatesStreams
    {
        /// <summary>
        /// Denotes a specified IStreamsIn is nominated for a specified IStreamsOut, such that the IStreamsOut
        /// may be connected to the nomination.
        /// </summary>
        /// <param name="candidateStreams">IStreamsIn streams from which to select.</param>
        /// <param name="precedingStream">IStreamsOut stream that shall feed the result of the nomination.</param>
        /// <returns>Returns the IStreamsIn result, or null if no appropriate IStreamsIn instance can be nominated.</returns>
        IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, IStreamsOut precedingStream);

        /// <summary>
        /// Denotes a specified IStreamsOut is nominated for a specified destination Address.
        /// </summary>
        /// <param name="candidateStreams">IStreamsOut streams from which to select.</param>
        /// <param name="destination">Destination Address that shall utilise the stream generated from the nomination.</param>
        /// <returns>Returns the IStreamsOut result, or null if no appropriate IStreamsOut object can be nominated.</returns>
        IStreamsOut NominateStream(IEnumerable<IStreamsOut> candidateStreams, Address destination);
    }
}
