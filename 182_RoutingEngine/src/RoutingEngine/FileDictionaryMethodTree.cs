/*
 * Creates stream objects of three kinds for a streaming node and registers each one through a
 * caller-supplied registrar delegate. A stream is returned only when the registrar answers Ok, and
 * null is returned otherwise. Protocols and resource reservations come from a shared
 * MethodEventArgsMethodTree. Instances are obtained through the nested exported
 * ComponentQueueMethodTree, which pairs a node and registrar with that shared dependency.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class FileDictionaryMethodTree
    {
        private readonly StreamingNode originatingAgent;
        /// <summary>
        /// Called on every stream built here; its Result decides between returning the stream and
        /// returning null.
        /// </summary>
        private readonly DiskAttributeMethodTree streamRegistrar;
        private readonly MethodEventArgsMethodTree connectionFinder;

        private FileDictionaryMethodTree(StreamingNode originatingAgent, DiskAttributeMethodTree streamRegistrar, MethodEventArgsMethodTree connectionFinder)
        {
            this.originatingAgent = originatingAgent;
            this.streamRegistrar = streamRegistrar;
            this.connectionFinder = connectionFinder;
        }

        /// <summary>
        /// Builds an internal stream addressed from this node's LocalID to destinationHost. Any
        /// exception during construction or registration becomes a null return, so callers see one
        /// failure signal.
        /// </summary>
        public InternalStream CheckDatabase(HostID destinationHost, ISpecifiesStreamedSignal spec)
        {
            try
            {
                var pack = new InternalStream(destinationHost, originatingAgent.LocalID, spec.Signal, spec.Source, spec.Destination);
                return streamRegistrar(pack) == Result.Ok ? pack : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the sending end on the connection's FromTerminal, using the protocol the finder
        /// reports for that connection. streamToFeed is optional and links this stream to the one
        /// it feeds.
        /// </summary>
        public OriginStream SelectDockingPane(HostID destinationHost, ISpecifiesStreamedSignal spec, Connection con, Int16 streamSlot, IStreamsIn streamToFeed = null)
        {
            CommunicationsProtocol downPackProtocol = connectionFinder.RebuildServer(con);

            var outSpec = new TerminalSpecifier(con.FromTerminal, streamSlot, downPackProtocol, spec.Source);

            var packStream = new OriginStream(destinationHost, spec.Signal, outSpec, spec.Destination)
                {
                    StreamToFeed = streamToFeed
                };

            return streamRegistrar(packStream) != Result.Ok ? null : packStream;
        }

        /// <summary>
        /// Reserves a streaming resource on the connection first, and builds the origin stream only
        /// when the finder accepts the reservation. The slot chosen by the reservation, spec2.Slot,
        /// becomes the stream's slot.
        /// </summary>
        public OriginStream AllocateBookmark(HostID destinationID, ISpecifiesStreamedSignal spec, Connection con)
        {
            var spec2 = new StreamingResourceSpecification(originatingAgent, spec.Signal, con);
            return connectionFinder.CheckDatabase(spec2, spec.Source) ? SelectDockingPane(destinationID, spec, con, spec2.Slot) : null;
        }

        /// <summary>
        /// Mirror of SelectDockingPane for the receiving end: it uses the connection's ToTerminal
        /// and the spec's Destination.
        /// </summary>
        public TerminalStream DisconnectBitmap(HostID destinationHost, ISpecifiesStreamedSignal spec, Connection con, Int16 streamSlot)
        {
            CommunicationsProtocol upPackProtocol = connectionFinder.RebuildServer(con);

            var inSpec = new TerminalSpecifier(con.ToTerminal, streamSlot, upPackProtocol, spec.Destination);

            var packStream = new TerminalStream(destinationHost, spec.Signal, inSpec, spec.Source);

            return streamRegistrar(packStream) != Result.Ok ? null : packStream;
        }

        /// <summary>
        /// Registers a stream and reports the outcome; anything other than Ok makes the factory
        /// methods return null.
        /// </summary>
        public delegate Result DiskAttributeMethodTree(Stream stream);

        /// <summary>
        /// Shared creation policy means the composition container hands out one factory instance,
        /// so all products share the same outputCollection.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        public class ComponentQueueMethodTree
        {
            private readonly MethodEventArgsMethodTree outputCollection;

            [ImportingConstructor]
            private ComponentQueueMethodTree([Import] MethodEventArgsMethodTree outputCollection)
            {
                this.outputCollection = outputCollection;
            }

            public FileDictionaryMethodTree PublishLine(StreamingNode node, FileDictionaryMethodTree.DiskAttributeMethodTree registrar)
            {
                return new FileDictionaryMethodTree(node, registrar, outputCollection);
            }
        }
    }
}
