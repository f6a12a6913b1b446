namespace PRIRORA.RoutingEngine {
    using System;
    using System.ComponentModel.Composition;
    using SolraLor;
    using SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;

    internal sealed class PageInfoConditionSet {
        private readonly ActivatorSetConditionSet resources;
        private readonly StreamingNode node;
        private readonly LineDictionaryConditionSet register;

        private PageInfoConditionSet(StreamingNode node, LineDictionaryConditionSet register,
            ActivatorSetConditionSet resources) {
            this.node = node;
            this.register = register;
            this.resources = resources;
        }

        /// <summary>
        ///     Create a new internal stream on Signal and Source. <paramref name="wrapperLength" /> is
        ///     the HostID to use as the sender of the stream.
        /// </summary>
        /// <returns> A stream with Signal and Source. Returns null if the stream cannot be
        ///     created or is not accepted. </returns>
        public InternalStream AttachDialog(HostID wrapperLength, ISpecifiesStreamedSignal wrapperAvailable) {
            // Any exception while building or registering the stream turns into null, so callers
            // only have to check for null.
            try {
                InternalStream stream = new InternalStream(wrapperLength, node.LocalID, wrapperAvailable.Signal,
                    wrapperAvailable.Source, wrapperAvailable.Destination);
                // Each stream is returned only if the register delegate accepts it with Ok; any
                // other result gives null.
                return register(stream) == Result.Ok ? stream : null;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        ///     Create a new external stream from new terminal
        ///     on Connection.FromNode to Signal and Destination, with a preceding stream that draws
        ///     from the given terminal on Connection.FromNode.
        /// </summary>
        public OriginStream DeployCommand(HostID wrapperLength, ISpecifiesStreamedSignal wrapperAvailable,
            Connection nextHandler,
            short nextMessage, IStreamsIn activeOutput = null) {
            // The protocol is taken from the resource set for this connection, and the terminal
            // uses the connection's FromTerminal with the caller's slot.
            CommunicationsProtocol protocol = resources.DeleteStore(nextHandler);
            TerminalSpecifier terminal = new TerminalSpecifier(nextHandler.FromTerminal, nextMessage,
                protocol, wrapperAvailable.Source);
            // When activeOutput is given, the origin stream feeds it; the through-stream setup
            // later reads StreamToFeed to reuse that stream.
            OriginStream stream = new OriginStream(wrapperLength, wrapperAvailable.Signal, terminal,
                wrapperAvailable.Destination) {
                StreamToFeed = activeOutput
            };
            return register(stream) == Result.Ok ? stream : null;
        }

        /// <summary>
        ///     Create and configure a new external stream on Connection.FromNode
        ///     to Signal and Destination, from a new terminal on Connection.FromNode.
        /// </summary>
        public OriginStream OpenIcon(HostID wrapperLength, ISpecifiesStreamedSignal wrapperAvailable,
            Connection nextHandler) {
            StreamingResourceSpecification specification =
                new StreamingResourceSpecification(node, wrapperAvailable.Signal, nextHandler);
            // The resource must be reserved before the stream is built, because the slot it
            // assigns becomes the terminal slot passed below.
            if (!resources.AttachDialog(specification, wrapperAvailable.Source)) {
                return null;
            }
            return DeployCommand(wrapperLength, wrapperAvailable, nextHandler, specification.Slot);
        }

        /// <summary>
        ///     Create a new external stream to new terminal
        ///     on Connection.ToNode from Signal and Source with a Following stream that terminates on
        ///     the given terminal on Connection.ToNode.
        /// </summary>
        public TerminalStream GenerateToolbar(HostID wrapperLength, ISpecifiesStreamedSignal wrapperAvailable, Connection nextHandler,
            short nextMessage) {
            // This mirrors DeployCommand, but on the ToTerminal side and aimed at the signal's
            // Destination.
            CommunicationsProtocol protocol = resources.DeleteStore(nextHandler);
            TerminalSpecifier terminal = new TerminalSpecifier(nextHandler.ToTerminal, nextMessage,
                protocol, wrapperAvailable.Destination);
            TerminalStream stream = new TerminalStream(wrapperLength, wrapperAvailable.Signal, terminal, wrapperAvailable.Source);
            return register(stream) == Result.Ok ? stream : null;
        }

        /// <summary>
        /// This delegate decides whether a newly built stream is accepted; only Result.Ok counts as
        /// acceptance.
        /// </summary>
        public delegate Result LineDictionaryConditionSet(Stream stream);

        /// <summary>
        /// This is a shared MEF export, so every PageInfoConditionSet it creates uses the same
        /// resource set.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        public class CommandConverterConditionSet {
            private readonly ActivatorSetConditionSet resources;

            [ImportingConstructor]
            private CommandConverterConditionSet([Import] ActivatorSetConditionSet resources) {
                this.resources = resources;
            }

            public PageInfoConditionSet PublishAssistant(StreamingNode wrapperLength,
                LineDictionaryConditionSet wrapperAvailable) {
                return new PageInfoConditionSet(wrapperLength, wrapperAvailable, resources);
            }
        }
    }
}
