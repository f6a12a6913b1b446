/*
 * Holds a host and two terminals and builds a ThroughStream between them in either direction; both
 * directions use Signals.Input. Disposing the builder drops the terminal references.
 */
namespace DualDomainRouting
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    internal sealed class ThroughStreamPairBuilder : DisposableObject
    {
        private readonly HostID _hostId;

        private TerminalSpecifier _firstTerminal;
        private TerminalSpecifier _secondTerminal;

        public ThroughStreamPairBuilder(HostID hostId, TerminalSpecifier firstTerminal, TerminalSpecifier secondTerminal)
        {
            _hostId = hostId;
            _firstTerminal = firstTerminal;
            _secondTerminal = secondTerminal;
        }

        public ThroughStream BuildForwardStream()
        {
            // The forward stream runs from the first terminal to the second.
            return new ThroughStream(_hostId, Signals.Input, _firstTerminal, _secondTerminal);
        }

        public ThroughStream BuildReverseStream()
        {
            // The reverse stream uses the same host and signal type, with the two terminals
            // swapped.
            return new ThroughStream(_hostId, Signals.Input, _secondTerminal, _firstTerminal);
        }

        /// <summary>
        /// The terminals are cleared only on managed disposal. The finally block makes sure base
        /// disposal still runs if clearing throws. After disposal, both build methods would pass
        /// null terminals.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    _firstTerminal = null;
                    _secondTerminal = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
