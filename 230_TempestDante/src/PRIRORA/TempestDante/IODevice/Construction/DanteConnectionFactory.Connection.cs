using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// The rest of <see cref="DanteConnectionFactory"/>, which no file held: the connection its integration
    /// handler registers for a device.
    /// </summary>
    public sealed partial class DanteConnectionFactory
    {
        /// <summary>
        /// The Dante connection between the device's Dante terminal and the local node's Dante port, carrying
        /// <paramref name="signals"/> both ways.
        /// </summary>
        private Connection DeploySymbol(DanteDeviceDriver danteDeviceDriver, Signals signals)
        {
            var id = new ConnectionID(BuildDanteTerminal(danteDeviceDriver), remoteDantePortTerminalDescriptor,
                SignalFlows.TransmitOrReceive);
            return DanteCommunicationsProtocol.Instance.BuildConnection(id, supportedSignalsSubSet: signals);
        }
    }
}
