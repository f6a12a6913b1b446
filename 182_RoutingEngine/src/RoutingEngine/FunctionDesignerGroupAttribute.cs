/*
 * Creates the streams a streaming node contributes to a route, and registers each one through a
 * caller-supplied delegate. The nested MEF-exported provider holds the shared resource service and
 * is the only way to construct an instance, pairing that service with a node and the delegate.
 * Internal streams are built on the node itself. Origin streams use a connection's source terminal
 * and terminal streams its destination terminal. Each method returns null when registration does
 * not report Ok.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class FunctionDesignerGroupAttribute
    {
        private readonly StreamingNode node;
        private readonly DialogScopeGroupAttribute addStream;
        private readonly BitmapSerializerGroupAttribute resources;

        private FunctionDesignerGroupAttribute(StreamingNode node, DialogScopeGroupAttribute addStream, BitmapSerializerGroupAttribute resources)
        {
            this.node = node;
            this.addStream = addStream;
            this.resources = resources;
        }

        public InternalStream PublishGroup(HostID host, ISpecifiesStreamedSignal specifier)
        {
            try
            {
                var stream = new InternalStream(host, this.node.LocalID, specifier.Signal, specifier.Source, specifier.Destination);
                // Exceptions from construction or from the delegate are swallowed and reported as
                // null, the same as a non-Ok registration.
                return this.addStream(stream) == Result.Ok ? stream : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public OriginStream AddSelection(HostID host, ISpecifiesStreamedSignal specifier,
            Connection connection, short slot, IStreamsIn streamToFeed = null)
        {
            var protocol = this.resources.AttachConnection(connection);
            // The origin terminal combines the connection's FromTerminal, the given slot and the
            // protocol resolved for the connection, tied to the specifier's source.
            var terminal = new TerminalSpecifier(connection.FromTerminal, slot, protocol, specifier.Source);
            var stream = new OriginStream(host, specifier.Signal, terminal, specifier.Destination);
            // StreamToFeed is set before registration so the delegate already sees it. A later
            // through step publishes it directly when it is a ThroughStream.
            stream.StreamToFeed = streamToFeed;
            if (this.addStream(stream) != Result.Ok) return null;
            return stream;
        }

        public OriginStream ShowTreeNode(HostID host, ISpecifiesStreamedSignal specifier, Connection connection)
        {
            var resource = new StreamingResourceSpecification(this.node, specifier.Signal, connection);
            // The resource reservation must succeed first, and no stream is created when it fails.
            // The resource's Slot, read after DeployControl, becomes the terminal slot.
            if (!this.resources.DeployControl(resource, specifier.Source))
                return null;
            return this.AddSelection(host, specifier, connection, resource.Slot);
        }

        public TerminalStream RemoveDrive(HostID host, ISpecifiesStreamedSignal specifier, Connection connection, short slot)
        {
            var protocol = this.resources.AttachConnection(connection);
            // Mirrors AddSelection, but uses ToTerminal and the specifier's destination and sets
            // no stream to feed.
            var terminal = new TerminalSpecifier(connection.ToTerminal, slot, protocol, specifier.Destination);
            var stream = new TerminalStream(host, specifier.Signal, terminal, specifier.Source);
            if (this.addStream(stream) != Result.Ok) return null;
            return stream;
        }

        [Export, PartCreationPolicy(CreationPolicy.Shared)]
        public class ActionProviderGroupAttribute
        {
            private readonly BitmapSerializerGroupAttribute resources;

            [ImportingConstructor]
            private ActionProviderGroupAttribute([Import] BitmapSerializerGroupAttribute resources)
            {
                this.resources = resources;
            }

            public FunctionDesignerGroupAttribute ClearServer(StreamingNode node, DialogScopeGroupAttribute addStream)
            {
                return new FunctionDesignerGroupAttribute(node, addStream, this.resources);
            }
        }

        /// <summary>
        /// Registration callback that receives a newly built stream; only Result.Ok counts as
        /// accepted.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        public delegate Result DialogScopeGroupAttribute(Stream stream);
    }
}
