/*
 * Holds a host ID and two terminal specifiers, and builds a ThroughStream between the terminals in
 * either direction. Disposal releases the references to the terminals.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    internal sealed class ThroughStreamsPair : DisposableObject
    {
        private readonly HostID hostId;
        private TerminalSpecifier firstTerminal;
        private TerminalSpecifier secondTerminal;

        public ThroughStreamsPair(HostID hostId, TerminalSpecifier firstTerminal, TerminalSpecifier secondTerminal)
        {
            this.hostId = hostId;
            this.firstTerminal = firstTerminal;
            this.secondTerminal = secondTerminal;
        }

        public ThroughStream CreateForwardStream() {
            // The forward stream runs from the first terminal to the second.
            return new ThroughStream(this.hostId, Signals.Right, this.firstTerminal, this.secondTerminal);
        }

        public ThroughStream CreateReverseStream() {
            // The reverse stream has the same host and signal as the forward stream but swaps the
            // source and destination terminals.
            return new ThroughStream(this.hostId, Signals.Right, this.secondTerminal, this.firstTerminal);
        }

        protected override void Dispose(bool canDisposeManagedResources) {
            // The base Dispose runs in finally, so it is reached even if clearing the fields
            // throws.
            try {
                if (canDisposeManagedResources) {
                    this.firstTerminal = null;
                    this.secondTerminal = null;
                }
            }
            finally {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
