/*
 * Creates the streams a StreamingNode takes part in and submits each to the applyStream delegate.
 * The new stream is returned only when the delegate answers Ok, and null otherwise. Instances come
 * only from the nested PluginInvokerDatabaseEditor, a shared MEF export that passes in the
 * imported NodeOptionsDatabaseEditor. That manager supplies the protocol for each connection and
 * reserves resources before JoinCondition opens an origin stream.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ViewListDatabaseEditor
    {
        #region Delegates

        /// <summary>
        /// Applies a newly created stream and reports the outcome. Anything other than Ok makes the
        /// caller drop the stream.
        /// </summary>
        public delegate Result ToolboxQueueDatabaseEditor(Stream stream);

        #endregion

        #region Private fields

        private readonly StreamingNode node;
        private readonly ToolboxQueueDatabaseEditor applyStream;
        private readonly NodeOptionsDatabaseEditor resourceManager;

        #endregion

        #region Construction

        private ViewListDatabaseEditor(StreamingNode node, ToolboxQueueDatabaseEditor applyStream, NodeOptionsDatabaseEditor resourceManager)
            {
            this.node = node;
            this.applyStream = applyStream;
            this.resourceManager = resourceManager;
            }

        #endregion

        #region Public methods

        /// <summary>
        /// The internal stream runs from hostId to this node, for the specifier's signal, source
        /// and destination.
        /// </summary>
        public InternalStream InsertXmlFile(HostID hostId,
            ISpecifiesStreamedSignal specifier)
            {
            try
                {
                var internalStream = new InternalStream(hostId,
                    node.LocalID,
                    specifier.Signal,
                    specifier.Source,
                    specifier.Destination);

                return applyStream(internalStream) == Result.Ok
                    ? internalStream
                    : null;
                }
            catch (Exception)
                {
                return null;
                }
            }

        /// <summary>
        /// The origin stream transmits on the connection's FromTerminal in the given slot, with the
        /// protocol the manager picks for that connection. streamToFeed, if given, is recorded as
        /// the stream it feeds.
        /// </summary>
        public OriginStream BatchBuildMemory(HostID hostId,
            ISpecifiesStreamedSignal specifier,
            Connection connection,
            short slot,
            IStreamsIn streamToFeed = null)
            {
            var communicationsProtocol = resourceManager.EnableQueue(connection);
            var txTerminalSpecifier =
                new TerminalSpecifier(connection.FromTerminal, slot,
                    communicationsProtocol, specifier.Source);
            var externalStream = new OriginStream(hostId, specifier.Signal, txTerminalSpecifier, specifier.Destination)
                                 {
                                     StreamToFeed = streamToFeed
                                 };

            if (applyStream(externalStream) != Result.Ok)
                return null;

            return externalStream;
            }

        public OriginStream JoinCondition(HostID hostId, 
            ISpecifiesStreamedSignal specifier,
            Connection connection)
            {
            // The caller does not choose the slot. It is read from the resource specification
            // after the manager has accepted it, and if the manager refuses, no stream is created.
            var resourceSpecification = new StreamingResourceSpecification(node,
                specifier.Signal, connection);

            if (!resourceManager.InsertXmlFile(resourceSpecification, specifier.Source))
                return null;

            return BatchBuildMemory(hostId, specifier, connection, resourceSpecification.Slot);
            }

        /// <summary>
        /// Mirrors BatchBuildMemory for the receiving end, using the connection's ToTerminal and
        /// the destination.
        /// </summary>
        public TerminalStream SortStream(HostID hostId,
            ISpecifiesStreamedSignal specifier,
            Connection connection,
            short slot)
            {
            var communicationsProtocol = resourceManager.EnableQueue(connection);
            var rxTerminalSpecifier = new TerminalSpecifier(connection.ToTerminal,
                slot, communicationsProtocol, specifier.Destination);

            var terminalStream = new TerminalStream(hostId, specifier.Signal, rxTerminalSpecifier,
                specifier.Source);

            if (applyStream(terminalStream) != Result.Ok)
                return null;

            return terminalStream;
            }

        [Export,PartCreationPolicy(CreationPolicy.Shared)]
        public class PluginInvokerDatabaseEditor
            {
            private readonly NodeOptionsDatabaseEditor resourceManager;

            [ImportingConstructor]
            private PluginInvokerDatabaseEditor([Import]NodeOptionsDatabaseEditor resourceManager)
                {
                this.resourceManager = resourceManager;
                }

            /// <summary>
            /// Each call returns a new editor for the given node and delegate, and all of them
            /// share this part's resource manager.
            /// </summary>
            public ViewListDatabaseEditor ExtractControl(StreamingNode node, ToolboxQueueDatabaseEditor applyStream)
                {
                return new ViewListDatabaseEditor(node, applyStream, resourceManager);
                }
            }

        #endregion
        }
    }
