namespace DualDomainRouting
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Creates copies of a specified TDM channel in a Dante device and vice-versa..
    /// </summary>
    internal sealed class ChannelCopier : DisposableObject
    {
        private readonly HostID hostId;

        private TerminalSpecifier tdmTerminal;

        private TerminalSpecifier danteTerminal;

        public ChannelCopier(
            HostID hostId,
            TerminalSpecifier tdmTerminal,
            TerminalSpecifier danteTerminal)
        {
            this.hostId = hostId;
            this.tdmTerminal = tdmTerminal;
            this.danteTerminal = danteTerminal;
        }

        /// <summary>
        /// Instantiates a new <see cref="ThroughStream"/> from the Tdm channel to the Dante channel.
        /// </summary>
        /// <returns>The <see cref="ThroughStream"/>.</returns>
        public ThroughStream CreateTdmToDanteStream()
        {
            // Terminal order sets the direction: TDM first makes TDM the source and Dante the
            // destination.
            return new ThroughStream(this.hostId, Signals.Bidirectional, this.tdmTerminal, this.danteTerminal);
        }

        /// <summary>
        /// Instantiates a new <see cref="ThroughStream"/> from the Dante channel to the Tdm channel.
        /// </summary>
        /// <returns>The <see cref="ThroughStream"/>.</returns>
        public ThroughStream CreateDanteToTdmStream()
        {
            // Same terminals as the TDM-to-Dante stream in reverse order, giving the opposite
            // direction.
            return new ThroughStream(this.hostId, Signals.Bidirectional, this.danteTerminal, this.tdmTerminal);
        }

        /// <summary>
        /// Performs deterministic cleanup and cleans up managed resources.
        /// </summary>
        /// <param name="canDisposeManagedResources">If <value>true</value>, release managed resources.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            // The finally block makes the base dispose run even if clearing the fields throws.
            try
            {
                if (canDisposeManagedResources)
                {
                    // The terminals are only cleared on explicit disposal; creating a stream
                    // afterwards passes null terminals.
                    this.tdmTerminal = null;
                    this.danteTerminal = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
