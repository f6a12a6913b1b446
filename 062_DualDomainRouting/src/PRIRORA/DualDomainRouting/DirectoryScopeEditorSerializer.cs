/*
 * Holds a host id and two terminals and builds ThroughStream objects between them, one for each
 * direction, both with the input signal.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
    internal sealed class DirectoryScopeEditorSerializer : DisposableObject
    {
        public DirectoryScopeEditorSerializer(
            HostID                            hostId,
            TerminalSpecifier                 firstTerminal,
            TerminalSpecifier                 secondTerminal)
        {
            this.hostId = hostId;
            this.firstTerminal = firstTerminal;
            this.secondTerminal = secondTerminal;
        }

        /// <summary>
        /// First terminal to second here; the next method swaps them, so the two results describe
        /// opposite directions over the same pair.
        /// </summary>
        public ThroughStream ListNetworkAndReplaceBuilder() => new ThroughStream(this.hostId, Signals.Input, this.firstTerminal, this.secondTerminal);
        public ThroughStream LoadNetworkAndReplaceBuilder() => new ThroughStream(this.hostId, Signals.Input, this.secondTerminal, this.firstTerminal);

        /// <summary>
        /// Only a managed dispose drops the terminal references, after which both factory methods
        /// would pass null terminals; base disposal runs even if clearing throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.firstTerminal = null;
                    this.secondTerminal = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private readonly HostID hostId;
        private TerminalSpecifier firstTerminal;
        private TerminalSpecifier secondTerminal;
    }
}
