using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>Routing switcher for dealing with endpoints that exist in both the TDM and Dante domains,
    /// on the same device.</summary>
    internal sealed class DualDomainRouteSwitcher : DisposableObject
    {
        private readonly HostID hostId;
        private TerminalSpecifier tdmTerminal;
        private TerminalSpecifier danteTerminal;

        public DualDomainRouteSwitcher(HostID hostId, TerminalSpecifier tdmTerminal, TerminalSpecifier danteTerminal)
        {
            this.hostId = hostId;
            this.tdmTerminal = tdmTerminal;
            this.danteTerminal = danteTerminal;
        }

        /// <summary>Facilitates Source to TDM, Destination to Dante routes even when Source and Destination have the same device.</summary>
        public ThroughStream CreateTdmToDanteStream() => new ThroughStream(hostId, Signals.Audio, tdmTerminal, danteTerminal);

        /// <summary>
        /// The reverse of CreateTdmToDanteStream, with the Dante terminal as input and the TDM
        /// terminal as output.
        /// </summary>
        public ThroughStream CreateDanteToTdmStream() => new ThroughStream(hostId, Signals.Audio, danteTerminal, tdmTerminal);

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Clearing the terminals means a stream created after disposal gets null
                    // terminals.
                    tdmTerminal = null;
                    danteTerminal = null;
                }
            }
            finally
            {
                // Runs in finally, so base disposal happens even if the cleanup above throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
