using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>
    /// Creates streams in either direction between two terminals on a host.
    /// </summary>
    internal sealed class TerminalStreamPair : DisposableObject
    {
        private readonly HostID hostId;
        private TerminalSpecifier firstTerminal;
        private TerminalSpecifier secondTerminal;

        public TerminalStreamPair(HostID hostId, TerminalSpecifier firstTerminal, TerminalSpecifier secondTerminal)
        {
            this.hostId = hostId;
            this.firstTerminal = firstTerminal;
            this.secondTerminal = secondTerminal;
        }

        /// <summary>
        /// Stream from the first terminal to the second
        /// </summary>
        public ThroughStream CreateForwardStream() => new ThroughStream(hostId, Signals.Stream, firstTerminal, secondTerminal);

        /// <summary>
        /// Stream from the second terminal to the first
        /// </summary>
        public ThroughStream CreateReverseStream() => new ThroughStream(hostId, Signals.Stream, secondTerminal, firstTerminal);

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only the terminal references are cleared; the host id stays set, and
                    // creating a stream after disposal would pass null terminals.
                    firstTerminal = null;
                    secondTerminal = null;
                }
            }
            finally
            {
                // In finally, so the base disposal runs even if the clearing above throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
