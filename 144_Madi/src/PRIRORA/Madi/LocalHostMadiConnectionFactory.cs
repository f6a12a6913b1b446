using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.Madi
{
    /// <summary>
    /// Singleton defines and creates the connections necessary to connect the 
    /// whole Madi module.
    /// </summary>
    [Export(typeof(LocalHostTdmConnectionFactory))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]

    public sealed class LocalHostMadiConnectionFactory : LocalHostTdmConnectionFactory
    {
        /// <summary>
        /// Added to the connector's Tx or Rx index to form the terminal number, e.g. Tx index 3
        /// gives terminal 103.
        /// </summary>
        public const short IndexOffsetForMadi = 100;

        private LocalHostMadiConnectionFactory()
            : base(MadiCommunicationsProtocol.Instance)
        {

        }

        /// <summary>
        /// Creates or retrieves a terminal representing the driver for a given MadiPort.
        /// </summary>
        /// <param name="portDriver"> The driver of the madi port for which to return a terminal.</param>
        /// <returns>The terminal.</returns>
        public Terminal GetLocalMadiTerminal(MadiPortDriver portDriver, SignalFlows signalFlow)
        {
            PriroraAssert.Assert(portDriver != null, "GetLocalMadiTerminal: portDriver is null");

            // The port's global index is narrowed to short, so it must fit in a short.
            return GetLocalTerminal((short)portDriver.GlobalIndex, signalFlow);
        }

        /// <summary>
        /// Creates or retrieves a terminal representing the driver for a given MadiPort.
        /// </summary>
        /// <param name="localTdmPortIndex"> The index of the local madi port for which to return a terminal.</param>
        /// <returns>The terminal.</returns>
        public override Terminal GetLocalTerminal(short localTdmPortIndex, SignalFlows signalFlow)
        {            
            //get Madi Connector here;
            var connectorPair = MadiConnector.Get(localTdmPortIndex);

            PriroraAssert.Assert(connectorPair != null, "GetLocalTerminal: connectorPair is null");

            // The same connector has separate Tx and Rx indexes; the signal flow picks which one
            // becomes the terminal number.
            int portIndex = signalFlow == SignalFlows.Tx ? connectorPair.TxIndex : connectorPair.RxIndex;

            // A new Terminal is built on each call from the local host id and the offset index.
            return new Terminal(LocalHostId, (short)(IndexOffsetForMadi+portIndex));
        }
    }
}
