using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>
    /// The routed channels's dual-domain, main-signal-flow throughstream controller.
    /// </summary>
    internal sealed class PathProviderConditionSet : DisposableObject
    {
        /// <summary>
        /// The host identifier.
        /// </summary>
        private readonly HostID hostId;

        /// <summary>
        /// The session's source streamable.
        /// </summary>
        private TerminalSpecifier source;

        /// <summary>
        /// The session's destination streamable.
        /// </summary>
        private TerminalSpecifier destination;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathProviderConditionSet"/> class.
        /// </summary>
        /// <param name="hostId">
        /// The host identifier.
        /// </param>
        /// <param name="source">
        /// The TDM end point device source network object handle.
        /// </param>
        /// <param name="destination">
        /// The Danté end point device destination network object handle.
        /// </param>
        public PathProviderConditionSet(HostID hostId, TerminalSpecifier source, TerminalSpecifier destination)
        {
            this.hostId = hostId;
            this.source = source;
            this.destination = destination;
        }

        /// <summary>
        /// Generates the domain's JAM (TDM) to STGD (Danté) throughstream.
        /// </summary>
        /// <returns>
        /// The TDM-to-Danté throughstream.
        /// </returns>
        public ThroughStream JoinTeltanexAndPublishAssistant()
        {
            // Source goes in first: TDM to Danté direction.
            return new ThroughStream(this.hostId, Signals.Main, this.source, this.destination);
        }

        /// <summary>
        /// Generates the domain's STGD (Danté) to JAM (TDM) throughstream.
        /// </summary>
        /// <returns>
        /// The Danté-to-TDM throughstream.
        /// </returns>
        public ThroughStream DisableStreamAndPublishAssistant()
        {
            // Endpoints swapped relative to the other method: Danté to TDM direction.
            return new ThroughStream(this.hostId, Signals.Main, this.destination, this.source);
        }

        /// <summary>
        /// Finalizes the callee.
        /// </summary>
        /// <param name="canDisposeManagedResources">
        /// Whether can finalize the callee's managed resources.
        /// </param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // References are released only on explicit dispose, not from a finalizer.
                if (canDisposeManagedResources)
                {
                    this.source = null;
                    this.destination = null;
                }
            }
            finally
            {
                // In finally so the base cleanup runs even if the release above throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
