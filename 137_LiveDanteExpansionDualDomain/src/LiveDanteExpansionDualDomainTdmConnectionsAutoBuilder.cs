/*
 * Exported init component that plugs the configured device detector and the local host MADI
 * connection factory into TdmConnectionsAutoBuilder. When the base asks for a remote device's TDM
 * terminal, it builds the MADI terminal at that expansion device from the host ID, the same way
 * the terminal streams builder derives the local terminal.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Madi;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LiveDanteExpansionDualDomainTdmConnectionsAutoBuilder :
        TdmConnectionsAutoBuilder,
        ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LiveDanteExpansionDualDomainTdmConnectionsAutoBuilder(ConfiguredLiveDanteExpansionDetector deviceDetector,
            LocalHostMadiConnectionFactory connectionFactory) :
            base(deviceDetector,
                connectionFactory)
        {
        }

        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
