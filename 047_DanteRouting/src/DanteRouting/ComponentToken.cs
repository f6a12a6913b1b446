namespace PRIRORA.DanteRouting
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteRouting;
    using PRIRORA.DanteRouting.NetworkTracking;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.Severity;

    /// <summary>
    /// Nominates Dante audio TX streams or Dante audio RX streams.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ComponentToken : INominatesStreams
    {
        /// <summary>
        /// Trace source shared by every instance of this part; its name is kept for log filtering,
        /// and must not be inferred from the class name.
        /// </summary>
        private static readonly TraceSource trace = new SeverityTraceSource("DanteRouting.Streaming.DanteAudioSignalStreamsNominator");
        private readonly DanteAudioSlotAssignmentRegistry dante;
        private readonly DanteIORegistry danteDevices;
        private readonly OutlineSerializer routingDevices;

        /// <summary>
        /// MEF builds this part once (CreationPolicy.Shared), so all three registries are shared
        /// with every other importer in the container.
        /// </summary>
        [ImportingConstructor]
        private ComponentToken(
            DanteAudioSlotAssignmentRegistry dante,
            DanteIORegistry danteDevices,
            OutlineSerializer routingDevices)
        {
            this.dante = dante;
            this.danteDevices = danteDevices;
            this.routingDevices = routingDevices;
        }

        /// <summary>
        /// Search through the <paramref name="availableStreams"/> looking for a Dante RX stream
        /// that has been subscribed to the given nominated Dante TX stream.
        /// </summary>
        /// <param name="availableStreams">Candidate streams to search for acceptable RX stream</param>
        /// <param name="forStream">Nominated stream to be subscribed to.</param>
        /// <returns>RX stream subscribed to the nominated TX stream; null if no RX stream is subscribed to the nominated TX stream.</returns>
        public IStreamsIn ExtractComponent(IEnumerable<IStreamsIn> availableStreams, IDanteAudioSource forStream)
        {
            // The dest registry is read once so that every candidate in the query below is checked
            // against the same registry instance.
            DanteAudioSlotAssignmentRegistry.DestToTerminalSlotAssignmentRegistry dests = this.dante.Dests;
            // The finder is disposable and is used lazily by the query, so FirstOrDefault must run
            // inside this using block; returning the unevaluated query would use a disposed
            // finder.
            using (var subscribedDestsFinder = new SubscribedDestsFinder(forStream))
            {
                // Candidates that are not Dante audio dests map to null and are skipped; the first
                // subscribed match in the input order wins, and later matches are ignored.
                return availableStreams.Select(availableStream => new { stream = availableStream, audioDest = dests.GetStreamedAudioDest(availableStream) })
                    .Where(audioStream => audioStream.audioDest != null)
                    .Where(audioStream => subscribedDestsFinder.DestIsSubscribedToSource(audioStream.audioDest))
                    .Select(audioStream => audioStream.stream).FirstOrDefault();
            }
        }

        /// <summary>
        /// Search through the <paramref name="availableStreams"/> looking for a Dante TX stream
        /// that can be subscribed to the given nominated Dante RX stream by routing.
        /// </summary>
        /// <param name="availableStreams">Candidate streams to search for acceptable TX stream</param>
        /// <param name="forStream">Nominated stream to subscribe to available TX stream</param>
        /// <returns>TX stream acceptable to subscribe to the nominated RX stream; null if no TX stream is acceptable.</returns>
        public IStreamsOut ExtractComponent(IEnumerable<IStreamsOut> availableStreams, IDanteAudioDest forStream)
        {
            // Resolves the source this dest is subscribed to; null means no usable subscription,
            // so no TX stream can match.
            IDanteAudioSource addressable = OptionsAttribute.ExtractComponent(forStream, this.routingDevices, trace);
            if (addressable == null)
            {
                return null;
            }

            // A TX stream qualifies only if the source assigned to its terminal and slot is the
            // very same instance as the subscribed source, because the test is by reference.
            DanteAudioSlotAssignmentRegistry.SourceToTerminalSlotAssignmentRegistry sources = this.dante.Sources;
            // Returns the first qualifying stream in input order, or null when the sequence is
            // empty or nothing matches.
            return availableStreams.Where(availableStream =>
                sources.GetAssignment(
                    new TerminalSlot(availableStream.Tx.Terminal, availableStream.Tx.SlotNumber)) == addressable).FirstOrDefault();
        }

        /// <summary>
        /// Search for a Dante RX stream subscribed to the Dante audio source of the given stream <paramref name="forStream"/>.
        /// </summary>
        /// <param name="availableStreams">Candidate streams to search for acceptable RX stream.</param>
        /// <param name="forStream">Output stream whose Dante audio source is to be subscribed to.</param>
        /// <returns>RX stream subscribed to the source of the given stream; null if there is none.</returns>
        IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> availableStreams, IStreamsOut forStream)
        {
            // Find the Dante audio source that is connected to the given Dante output stream.
            // This will return null if the stream is not a Dante stream.
            IDanteAudioSource source = this.dante.Sources.GetStreamedAudioSource(forStream);
            // Output streams that are not Dante streams give no source, so the search is not
            // attempted.
            if (source == null)
            {
                return null;
            }

            // Find the Dante RX streams that are subscribed to the given source.
            return this.ExtractComponent(availableStreams, source);
        }

        /// <summary>
        /// Search for a Dante TX stream for the Dante audio dest at the given IO.Net <paramref name="address"/>.
        /// </summary>
        /// <param name="availableStreams">Candidate streams to search for acceptable TX stream.</param>
        /// <param name="address">Address of the Dante audio dest.</param>
        /// <returns>TX stream for the dest at the given address; null if there is none.</returns>
        IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> availableStreams, Address address)
        {
            // Find the Dante audio dest at the given address.
            // This will return null if the address is not that of a Dante audio dest.
            IDanteAudioDest dest = this.danteDevices.Dests.GetByAddress(address);
            // Addresses that are not Dante audio dests have nothing to nominate.
            if (dest == null)
            {
                return null;
            }

            // Find the Dante TX stream that the given dest is subscribed to.
            return this.ExtractComponent(availableStreams, dest);
        }
    }
}
