/*
 * Makes and removes routes between MIDI sources and destinations, tracing each outcome to one
 * static trace source. FindDockingPane and CleanTextFile follow the same path: resolve the source
 * address in RebuildStore, then resolve the destination address in AttachAssistant. Each then
 * calls the destination's SourceSummer stage with a NetworkResolverPaneSite built from the source
 * and its position: DisconnectServer to make the route, AttachContext to remove it. The first step
 * that fails returns its own SymbolFactoryPaneSite code and skips the rest. Successful is returned
 * only after all three steps pass.
 */
namespace MidiIO
{
    using PRIRORA.RoutingEngine;

    using PRIRORA.SolraLor;

    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using System.Diagnostics;
    /// <summary>
    /// Routes MIDI sources to MIDI destinations.
    /// </summary>
    public class ControlOptions : ViewPaneSite<TextFileEventArgs, ComponentConverter>
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlOptions"/> class.
        /// </summary>
        /// <param name="childHandler">The sources and destinations to route.</param>
        public ControlOptions(SelectionHelper childHandler)
            : base(childHandler,  Signals.FormatPortConnected)
        {
        }
        #endregion

        #region Tracing support
        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly SeverityTraceSource childHandler =
            new SeverityTraceSource("Routing.MidiSignalRouter", true);

        /// <summary>
        /// Gets the trace source that this component should use to record.
        /// </summary>
        /// <value>The trace source.</value>
        protected override SeverityTraceSource AttachContext
        {
            get
            {
                return ControlOptions.childHandler;
            }
        }
        #endregion

        #region ConnectorFilter Members

        /// <summary>
        /// Routes the specified source to the specified destination.
        /// </summary>
        /// <param name="scope">The source.</param>
        /// <param name="lastAttachment">The destination.</param>
        /// <returns>The result of the operation.</returns>
        public override SymbolFactoryPaneSite FindDockingPane(Address scope, Address lastAttachment)
        {
            int sessionPosition;
            // The lookup reports the source's position through sessionPosition. That position and
            // the source together form the NetworkResolverPaneSite handed to the destination
            // below.
            TextFileEventArgs filterChain = FreeNode.RebuildStore.AttachContext(scope, out sessionPosition);
            // The source is checked first, so when both addresses are unknown the result is
            // SourceNameNotFound and the destination is never looked up.
            if (filterChain == null)
            {
                ControlOptions.childHandler.TraceEvent(TraceEventType.Error, 0,
                    "MakeRoute: Failed to recover MIDI source for \"{0}\".",
                    scope);

                return SymbolFactoryPaneSite.SourceNameNotFound;
            }

            int currentPosition;
            // currentPosition is the destination-side position, passed alongside the resolver in
            // the connection call.
            ComponentConverter publisher = FreeNode.AttachAssistant.AttachContext(lastAttachment, out currentPosition);
            if (publisher == null)
            {
                ControlOptions.childHandler.TraceEvent(TraceEventType.Error, 0,
                    "MakeRoute: Failed to recover MIDI dest for \"{0}\".",
                    lastAttachment);

                return SymbolFactoryPaneSite.DestNameNotFound;
            }

            // A false return from the destination's stage is reported as StaleConnectorResolver,
            // and no routed trace is written.
            if (!publisher.SourceSummer.DisconnectServer(
                new NetworkResolverPaneSite<TextFileEventArgs>(filterChain, sessionPosition), currentPosition))
            {
                ControlOptions.childHandler.TraceEvent(TraceEventType.Error, 0,
                    "MakeRoute: Failed to feed \"{0}\" with \"{1}\"",
                    publisher, filterChain);

                return SymbolFactoryPaneSite.StaleConnectorResolver;
            }

            // The Information-level trace is written only after the connection call has returned
            // true.
            ControlOptions.childHandler.TraceEvent(TraceEventType.Information, 0,
                "MakeRoute: Routed \"{0}\" to \"{1}\"", filterChain, publisher);

            return SymbolFactoryPaneSite.Successful;
        }

        /// <summary>
        /// Removes the route from the specified source to the specified destination.
        /// </summary>
        /// <param name="scope">The source.</param>
        /// <param name="lastAttachment">The destination.</param>
        /// <returns>The result of the operation.</returns>
        public override SymbolFactoryPaneSite CleanTextFile(Address scope, Address lastAttachment)
        {
            int sessionPosition;
            // Uses the same lookup order and failure codes as FindDockingPane; only the call made
            // on SourceSummer differs.
            TextFileEventArgs filterChain = FreeNode.RebuildStore.AttachContext(scope, out sessionPosition);
            if (filterChain == null)
            {
                ControlOptions.childHandler.TraceEvent(TraceEventType.Error, 0,
                    "MakeRoute: Failed to recover MIDI source for \"{0}\".",
                    scope);

                return SymbolFactoryPaneSite.SourceNameNotFound;
            }

            int currentPosition;
            ComponentConverter publisher = FreeNode.AttachAssistant.AttachContext(lastAttachment, out currentPosition);
            if (publisher == null)
            {
                ControlOptions.childHandler.TraceEvent(TraceEventType.Error, 0,
                    "UnmakeRoute: Failed to recover MIDI dest for \"{0}\".",
                    lastAttachment);

                return SymbolFactoryPaneSite.DestNameNotFound;
            }

            // A new resolver is built here from the source and its position, not one kept from
            // FindDockingPane. A false return maps to StaleConnectorResolver, as on the make path.
            if (!publisher.SourceSummer.AttachContext(
                new NetworkResolverPaneSite<TextFileEventArgs>(filterChain, sessionPosition), currentPosition))
            {
                ControlOptions.childHandler.TraceEvent(TraceEventType.Error, 0,
                    "UnmakeRoute: Failed to unmake route from \"{0}\" to \"{1}\"", filterChain, publisher);

                return SymbolFactoryPaneSite.StaleConnectorResolver;
            }

            ControlOptions.childHandler.TraceEvent(TraceEventType.Information, 0,
                "UnmakeRoute: Unmade route from \"{0}\" to \"{1}\"", filterChain, publisher);

            return SymbolFactoryPaneSite.Successful;
        }
        #endregion
    }
}
