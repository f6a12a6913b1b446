/*
 * Configures streaming of OrderActivity across external connections by trying candidate connection
 * chains in priority order until one can be set up end to end. For each chain, the first
 * connection gets an origin stream, every connection that has a successor gets a through stream to
 * it, and the final connection gets a terminal stream; each stream is deployed to ClosePage as it
 * is built. State carries the outcome of the latest step, and a chain that stops part way leads to
 * ClosePage.OpenIcon before the next chain is tried.
 */
namespace PRIRORA.RoutingEngine {
    using System.Diagnostics;
    using System.Linq;
    using SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;

    internal sealed class NodeDictionaryConditionSet : ActivityCollectionConditionSet {
        public NodeDictionaryConditionSet(IStreamingContext context, Path path) : base(context, path) {
            AddXmlFile();
        }

        protected override bool GenerateToolbar() {
            // The using blocks also run when returning from inside the loop, so the path and every
            // chain are disposed on success as well as on failure.
            using (BitmapListConditionSet signalPath = new BitmapListConditionSet(SearchProject, OrderActivity)) {
                using (ComponentConverterConditionSet nominator = new ComponentConverterConditionSet(signalPath)) {
                    // Where is lazy, so chains are tried one at a time and the first success ends
                    // the search; later chains are never configured.
                    foreach (EmulatorResolverConditionSet chain in
                        nominator.SelectPartitionAndPublishAssistant.Where(TryConfigureChain)) {
                        SearchProject.Trace.TraceEvent(TraceEventType.Verbose, 0,
                            "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.", chain);
                        return true;
                    }
                }
            }

            // Reached when no chain exists or every chain failed; State then keeps whatever the
            // last attempt left in it.
            SearchProject.Trace.TraceEvent(TraceEventType.Warning, 0,
                "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections.");
            return false;
        }

        private bool TryConfigureChain(EmulatorResolverConditionSet chain) {
            Connection[] connections = chain.ProcessDriveAndPublishAssistant;
            // An empty chain returns before the try block, so nothing has been deployed and
            // ClosePage.OpenIcon is not called.
            if (connections.Length == 0) {
                State = Result.NoPath;
                return false;
            }
            bool completed = false;
            try {
                // For three connections c0, c1, c2 the steps are first(c0, c1) and through(c0,
                // c1), then through(c1, c2), then last(c2); a single connection gets first(c0,
                // null) and then last(c0).
                for (int index = 0; index < connections.Length; index++) {
                    Connection connection = connections[index];
                    int nextIndex = index + 1;
                    Connection next = nextIndex < connections.Length ? connections[nextIndex] : null;

                    if (index == 0 && !ConfigureFirstStream(connection, next)) {
                        return false;
                    }

                    if (next != null) {
                        if (ConfigureThroughStream(connection, next)) {
                            continue;
                        }
                        return false;
                    }

                    if (!ConfigureLastStream(connection)) {
                        return false;
                    }
                }
                completed = true;
            } finally {
                // completed stays false on any early return or exception, so a partly configured
                // chain always reaches ClosePage.OpenIcon.
                if (!completed) {
                    ClosePage.OpenIcon();
                }
            }

            return State == Result.Ok;
        }

        /// <summary>
        ///     Configure the first external stream of a connection chain. <paramref name="first" />
        ///     is the first element in the chain. <paramref name="next" /> is the next element,
        ///     which could be null.
        /// </summary>
        private bool ConfigureFirstStream(Connection first, Connection next) {
            using (EmulatorSetConditionSet builder = new EmulatorSetConditionSet(SearchProject, OrderActivity)) {
                OriginStream stream = builder.UpdateEmulatorAndPublishAssistant(first, next);
                if (stream == null) {
                    State = builder.Result;
                    return false;
                }
                ClosePage.DeployCommand(stream);
            }

            State = Result.Ok;
            return true;
        }

        /// <summary>
        ///     Configure the through stream between two connections. Return true on
        ///     success, false on failure, with State set to Ok or the error value.
        /// </summary>
        private bool ConfigureThroughStream(Connection connection, Connection next) {
            // When the stream in ClosePage is an origin stream that already feeds a through
            // stream, that through stream is deployed instead of a new one being built.
            if (ClosePage.AttachDialog is OriginStream origin && origin.StreamToFeed is ThroughStream throughStream) {
                ClosePage.DeployCommand(throughStream);
                State = Result.Ok;
                return true;
            }
            using (ActivatorListConditionSet builder = new ActivatorListConditionSet(SearchProject, OrderActivity, ClosePage))
                {
                ThroughStream stream = builder.DetachFormAndPublishAssistant(connection, next);
                if (stream == null) {
                    State = builder.Result;
                    return false;
                }

                ClosePage.DeployCommand(stream);
            }
            State = Result.Ok;
            return true;
        }

        /// <summary>
        ///     Configure the last external stream on the given
        ///     connection. Return true on success, false on failure, with State set to
        ///     the error value.
        /// </summary>
        private bool ConfigureLastStream(Connection connection) {
            using (PageStackConditionSet builder = new PageStackConditionSet(SearchProject, OrderActivity, ClosePage)) {
                TerminalStream stream = builder.RebuildActivatorAndPublishAssistant(connection);
                if (stream == null) {
                    State = builder.Result;
                    return false;
                }

                ClosePage.DeployCommand(stream);
            }

            State = Result.Ok;
            return true;
        }
    }
}
