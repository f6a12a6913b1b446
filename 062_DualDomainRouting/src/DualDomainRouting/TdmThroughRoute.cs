/*
 * Holds a host and a source/destination pair of terminals, and builds TDM audio through-streams
 * between them on that host, one for each direction. Disposal clears the terminal references.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>
    /// Provides basic methods for representing dual-domain unicast TDM-to-TDM routes.
    /// </summary>

    internal sealed class TdmThroughRoute : DisposableObject
    {

        #region Private Instance Fields

        private readonly HostID hostId;
        private TerminalSpecifier source;
        private TerminalSpecifier destination;
        #endregion

        #region Construction and Destruction
        

        public TdmThroughRoute(
            HostID hostId,
            TerminalSpecifier source,
            TerminalSpecifier destination)
        {
            this.hostId = hostId;
            this.source = source;
            this.destination = destination;
        }

        #endregion

        #region Public Instance Methods

        public ThroughStream CreateForwardStream()
        {
            // Runs from source to destination, the forward leg of the route.
            return new ThroughStream(hostId, Signals.TdmAudio, source, destination);
        }

        public ThroughStream CreateReverseStream()
        {
            // Uses the same terminals swapped, so the two streams together cover both directions
            // between the pair.
            return new ThroughStream(hostId, Signals.TdmAudio, destination, source);
        }
        #endregion
        #region Protected Instance Methods

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The references are cleared only on explicit disposal; after that, both Create
                // methods would pass null terminals.
                if (canDisposeManagedResources)
                {
                    source = null;
                    destination = null;
                }
            }
            finally
            {
                // Runs even if clearing throws, so the base class always completes its own
                // disposal.
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion
    }
}
