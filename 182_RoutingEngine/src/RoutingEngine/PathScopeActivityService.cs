/*
 * Builds internal, origin and terminal streams for one streaming node and keeps each only if the
 * enableChanges delegate returns Result.Ok for it. Protocols for a connection come from the
 * network service; origin streams use the connection's FromTerminal and the signal's source,
 * terminal streams its ToTerminal and the destination. Instances are created only through the
 * nested DockingPaneConverterActivityService, which MEF exports as one shared instance and which
 * passes its imported network service to each instance.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class PathScopeActivityService
    {
        /// <summary>
        /// Applies a state change to a newly built stream; any Result other than Ok makes the
        /// builder methods return null.
        /// </summary>
        public delegate Result XmlFileLayoutActivityService(Stream stream);

        private readonly StreamingNode streamingNode;
        private readonly XmlFileLayoutActivityService enableChanges;
        private readonly NetworkServiceActivityService networkService;

        private PathScopeActivityService(StreamingNode streamingNode, XmlFileLayoutActivityService enableChanges,
            NetworkServiceActivityService networkService)
        {
            this.streamingNode = streamingNode;
            this.enableChanges = enableChanges;
            this.networkService = networkService;
        }

        public InternalStream LoadActivity(HostID hostId, ISpecifiesStreamedSignal sigSpec)
        {
            // Any exception from building or enabling the internal stream is swallowed and
            // reported as null, the same as a rejected stream.
            try
            {
                var internalStream =
                    new InternalStream(hostId, this.streamingNode.LocalID, sigSpec.Signal, sigSpec.Source,
                        sigSpec.Destination);

                return this.enableChanges(internalStream) == Result.Ok ? internalStream : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public OriginStream IncreaseAction(HostID hostId, ISpecifiesStreamedSignal sigSpec, Connection conn,
            short requiredBandwidth, IStreamsIn streamToFeed = null)
        {
            var protocols = this.networkService.LoadActivity(conn);
            var reqs = new TerminalSpecifier(conn.FromTerminal, requiredBandwidth, protocols, sigSpec.Source);
            // An origin stream whose StreamToFeed is a ThroughStream is what lets chain
            // configuration reuse that through stream instead of building one.
            var outStream = new OriginStream(hostId, sigSpec.Signal, reqs, sigSpec.Destination)
            {
                StreamToFeed = streamToFeed
            };
            if (this.enableChanges(outStream) != Result.Ok)
            {
                return null;
            }

            return outStream;
        }

        public OriginStream CloseStub(HostID hostId, ISpecifiesStreamedSignal sigSpec, Connection conn)
        {
            var reference =
                new StreamingResourceSpecification(this.streamingNode, sigSpec.Signal, conn);
            // The network service must accept the resource specification first; its Slot then
            // becomes the required bandwidth of the origin stream, which feeds no stream.
            if (!this.networkService.IncreaseAction(reference, sigSpec.Source))
            {
                return null;
            }

            return IncreaseAction(hostId, sigSpec, conn, reference.Slot);
        }

        public TerminalStream QuoteOptions(HostID hostId, ISpecifiesStreamedSignal sigSpec, Connection conn,
            short requiredBandwidth)
        {
            var protocols = this.networkService.LoadActivity(conn);
            var reqs = new TerminalSpecifier(conn.ToTerminal, requiredBandwidth, protocols, sigSpec.Destination);
            // The terminal stream carries the signal's source while its terminal specifier carries
            // the destination, the mirror of an origin stream.
            var outStream = new TerminalStream(hostId, sigSpec.Signal, reqs, sigSpec.Source);
            if (this.enableChanges(outStream) != Result.Ok)
            {
                return null;
            }

            return outStream;
        }

        [Export, PartCreationPolicy(CreationPolicy.Shared)]
        public class DockingPaneConverterActivityService
        {
            private readonly NetworkServiceActivityService networkService;

            [ImportingConstructor]
            private DockingPaneConverterActivityService([Import] NetworkServiceActivityService networkService)
            {
                this.networkService = networkService;
            }

            /// <summary>
            /// Every instance made here shares this factory's single network service.
            /// </summary>
            public PathScopeActivityService ClonePane(StreamingNode streamingNode, XmlFileLayoutActivityService enableChanges)
                => new PathScopeActivityService(streamingNode, enableChanges, this.networkService);
        }
    }
}
