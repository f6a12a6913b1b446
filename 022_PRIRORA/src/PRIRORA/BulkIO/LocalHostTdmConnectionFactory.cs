using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Makes the terminals on the local host through which one TDM protocol (MADI, Blacklight, ...)
    /// reaches its ports. Each protocol's factory is exported through MEF as a
    /// LocalHostTdmConnectionFactory, and LocalHostTdmTerminalLookup finds it by its protocol.
    /// </summary>
    public abstract class LocalHostTdmConnectionFactory
    {
        private readonly TdmCommunicationsProtocol communicationsProtocol;

        protected LocalHostTdmConnectionFactory(TdmCommunicationsProtocol communicationsProtocol)
        {
            this.communicationsProtocol = communicationsProtocol;
        }

        /// <summary>
        /// The protocol whose local terminals this factory makes.
        /// </summary>
        public TdmCommunicationsProtocol CommunicationsProtocol
        {
            get { return communicationsProtocol; }
        }

        /// <summary>
        /// The id of the local host, on which the terminals are.
        /// </summary>
        protected HostID LocalHostId
        {
            get { return NetManager.Instance.LocalId; }
        }

        /// <summary>
        /// Gets the local host's terminal of a TDM port for the given direction.
        /// </summary>
        public abstract Terminal GetLocalTerminal(short localTdmPortIndex, SignalFlows signalFlow);

        /// <summary>
        /// Builds the connections between a local TDM port and a remote device's terminal: one from
        /// the port's transmit terminal to the device and one from the device to its receive terminal.
        /// </summary>
        public Connection[] BuildConnections(short localTdmPortIndex, Terminal remoteTerminal)
        {
            var toRemote = new ConnectionID(GetLocalTerminal(localTdmPortIndex, SignalFlows.Transmit), remoteTerminal, SignalFlows.Transmit);
            var fromRemote = new ConnectionID(remoteTerminal, GetLocalTerminal(localTdmPortIndex, SignalFlows.Receive), SignalFlows.Transmit);
            return new[] { communicationsProtocol.BuildConnection(toRemote), communicationsProtocol.BuildConnection(fromRemote) };
        }
    }
}
