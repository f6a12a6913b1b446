/*
 * Builds a streaming node for a host domain through a MEF-shared factory, and adds two things to
 * the base node: a set of static streams, and the choice of an existing through stream for a
 * connection pair. AddStaticStreams stores streams with AddStream and remembers only those that
 * succeeded. StreamIsStatic and DeployCommand consult that set, so DeployCommand skips removal for
 * static streams. ReplacePage and the two NominateThroughStream overloads narrow the node's
 * through streams to those between an rx and a tx connection. A nominator from the signal-type
 * registry then picks one, and when none is picked ReplacePage falls back to the first remaining
 * candidate.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Streaming
{
    public sealed class DynamicStreamingNode : StreamingNode
    {

        /// <summary>
        /// Gathers the three imported services into one shared part, so the factory can pass them
        /// to every node it builds.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private sealed class MefImports
        {
            [Import]
            public global::PRIRORA.RoutingEngine.StreamStateConfigurer StateChanger { get; private set; }
            [Import]
            public global::PRIRORA.RoutingEngine.StreamBuilder.Factory StreamBuilderFactory { get; private set; }
            [Import]
            public SignalTypeStreamerRegistry SignalTypeStreamerRegistry { get; private set; }
        }
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class Factory
        {
            private readonly MefImports _mef;
            [ImportingConstructor]
            private Factory(MefImports mef)
            {
                _mef = mef;
            }
            /// <summary>
            /// Asserts that a host domain is given; each call returns a new node, but all nodes
            /// receive the same shared imports instance.
            /// </summary>
            public DynamicStreamingNode BuildNode(Host hostDomain)
            {
                PriroraAssert.Assert((object) hostDomain != null);
                return new DynamicStreamingNode(hostDomain, _mef);
            }
        }



        private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;
        private readonly global::PRIRORA.RoutingEngine.StreamBuilder streamBuilder;
        /// <summary>
        /// Holds the streams added through AddStaticStreams whose AddStream result was Ok; every
        /// read and write locks on the set itself.
        /// </summary>
        private readonly HashSet<Stream> staticStreamSet = new HashSet<Stream>();

        private DynamicStreamingNode(Host hostDomain, MefImports imports)
            : base(hostDomain, imports.StateChanger)
        {
            // The builder gets AddStream as its StoreStream callback, so streams it builds are
            // stored like static ones but never enter the static set.
            streamBuilder = imports.StreamBuilderFactory.Create(
                this, new global::PRIRORA.RoutingEngine.StreamBuilder.StoreStream(AddStream));
            this.signalTypeStreamerRegistry = imports.SignalTypeStreamerRegistry;
        }

        internal global::PRIRORA.RoutingEngine.StreamBuilder StreamBuilder
        {
            get { return streamBuilder; }
        }

        protected override bool StreamIsStatic(Stream stream)
        {
            lock (staticStreamSet)
                return staticStreamSet.Contains(stream);
        }

        /// <summary>
        /// Adds each stream and returns a result for every one, but only streams with Result.Ok
        /// join the static set; for example, three streams where the second fails give a
        /// three-entry dictionary and two static streams. Duplicates are ruled out by the
        /// assertion, and ToDictionary would also throw on a repeated key. The whole batch runs
        /// under the set's lock, so StreamIsStatic blocks until every stream has been added.
        /// </summary>
        public Dictionary<Stream, Result> AddStaticStreams(params Stream[] staticStreams)
        {
            PriroraAssert.Assert(staticStreams != null &&
                             staticStreams.Distinct().Count() == staticStreams.Length);
            lock (staticStreamSet)
            {
                var results = staticStreams.ToDictionary(stream => stream, AddStream);
                staticStreamSet.AddRange(
                    results.Where(pair => pair.Value == Result.Ok).Select(pair => pair.Key));
                return results;
            }
        }

        /// <summary>
        /// Checks run in order: an invalid stream, then a stream still in use, are refused before
        /// anything changes. A static stream reports Ok and stays stored, and any other stream is
        /// removed, returning RemoveStream's result.
        /// </summary>
        internal Result DeployCommand(Stream stream)
        {
            PriroraAssert.Assert(stream != null);
            if (!ValidateStream(stream))
                return Result.InvalidStream;
            if (stream.UsageCount != 0)
                return Result.StreamInUse;
            return StreamIsStatic(stream) ? Result.Ok : RemoveStream(stream);
        }

        /// <summary>
        /// For a virtual rx connection, a nominator chosen by the feeding stream decides first.
        /// Otherwise, for a virtual tx connection, a nominator chosen by the path's destination and
        /// signal decides, and path is only read in that case. When nomination yields nothing, the
        /// first through stream between the two connections is returned, or null if there is none.
        /// That candidate list is filtered to the given rx slot only when rx is not virtual.
        /// </summary>
        internal ThroughStream ReplacePage(
            Connection rxConnection,
            short slotNumber,
            Connection txConnection,
            IStreamsOut feedingStream,
            Path path)
        {
            PriroraAssert.Assert(txConnection != null);
            var whereBetween = ThroughStreams.ToArray().WhereBetween(rxConnection, txConnection);
            if (rxConnection.IsVirtual)
            {
                var throughStream = NominateThroughStream(rxConnection, txConnection, feedingStream);
                if (throughStream != null)
                    return throughStream;
            }
            else
            {
                if (txConnection.IsVirtual)
                {
                    var throughStream = NominateThroughStream(
                        rxConnection, txConnection, path.Destination, path.Signal);
                    if (throughStream != null)
                        return throughStream;
                }
                whereBetween = whereBetween.Where(candidate => candidate.Rx.SlotNumber == slotNumber);
            }

            return whereBetween.FirstOrDefault();
        }


        public ThroughStream NominateThroughStream(
            Connection rxConnection,
            Connection txConnection,
            IStreamsOut feedingStream)
        {
            PriroraAssert.Assert(rxConnection != null);
            PriroraAssert.Assert(txConnection != null);
            PriroraAssert.Assert(feedingStream != null);
            // feedingStream must be a Stream for this cast to succeed; the nominator is looked up
            // by its signal and the rx connection's ToTerminal.
            var nominator = GetStreamsNominator(((Stream) feedingStream).Signal, rxConnection.ToTerminal);
            if (nominator == null)
                return null;

            var throughStreams = ThroughStreams.ToArray().WhereBetween(rxConnection, txConnection);
            // A nominated stream that is not a ThroughStream counts as no nomination.
            var throughStream = nominator.NominateStream(throughStreams, feedingStream) as ThroughStream;
            if (throughStream == null)
                return null;

            Trace.TraceEvent(TraceEventType.Information, 0,
                             @"Nominating {0} for {1}.", throughStream, feedingStream);
            return throughStream;
        }

        public ThroughStream NominateThroughStream(
            Connection rxConnection,
            Connection txConnection,
            Address destination, Signals signalType)
        {
            PriroraAssert.Assert(rxConnection != null);
            PriroraAssert.Assert(txConnection != null);

            // Unlike the other overload, the nominator is looked up on the tx connection's
            // FromTerminal and picks by destination address instead of by feeding stream.
            var nominator = GetStreamsNominator(signalType, txConnection.FromTerminal);
            if (nominator == null)
                return null;

            var throughStreams = ThroughStreams.ToArray().WhereBetween(rxConnection, txConnection);
            var throughStream = nominator.NominateStream(throughStreams, destination) as ThroughStream;
            if (throughStream == null)
                return null;

            Trace.TraceEvent(TraceEventType.Information, 0,
                             @"Nominating {0} for {1} and {2}.", throughStream, destination, signalType);
            return throughStream;
        }

        /// <summary>
        /// Yields null when the registry returns no external streamer, which both overloads treat
        /// as no nomination.
        /// </summary>
        private INominatesStreams GetStreamsNominator(Signals signal, Terminal terminal)
        {
            return this.signalTypeStreamerRegistry
                .GetExternalSignalStreamer(signal, terminal)
                ?.StreamsNominator;
        }
    }
}
