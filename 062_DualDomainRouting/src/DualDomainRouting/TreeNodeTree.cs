/*
 * Holds a host ID and two terminals, and builds dual-domain ThroughStream objects between them.
 * One factory method builds a stream from the first terminal to the second, and the other from the
 * second to the first. Disposal releases the terminal references.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    internal sealed class TreeNodeTree : DisposableObject
    {
        private readonly HostID hostId;
        private TerminalSpecifier firstTerminal;
        private TerminalSpecifier secondTerminal;

        public TreeNodeTree(HostID hostId,
                       TerminalSpecifier firstTerminal,
                       TerminalSpecifier secondTerminal)
        {
            this.hostId = hostId;
            this.firstTerminal = firstTerminal;
            this.secondTerminal = secondTerminal;
        }

        public ThroughStream ListFunctionAndJoinDirectory()
        {
            // The stream runs from the first terminal to the second. A new stream object is built
            // on every call.
            return new ThroughStream(hostId,
                                          Signals.DualDomain,
                                          firstTerminal,
                                          secondTerminal);
        }

        public ThroughStream DetachDeviceAndJoinDirectory()
        {
            // The terminals are passed in the reverse order, giving the opposite direction over
            // the same host and signal.
            return new ThroughStream(hostId,
                                          Signals.DualDomain,
                                          secondTerminal,
                                          firstTerminal);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The terminals are cleared only on explicit disposal, not on the finalizer path.
                if (canDisposeManagedResources)
                {
                    firstTerminal = null;
                    secondTerminal = null;
                }
            }

            finally
            {
                // The finally block makes sure base disposal runs even if clearing the fields
                // throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
