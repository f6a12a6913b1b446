/*
 * Plugs the inherited TDM connection auto-building into the expansion device as a MEF init
 * component, built from a device detector and a local MADI connection factory. Its only change is
 * the remote TDM terminal, which becomes a MADI terminal on the expansion device.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Madi;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// No creation policy is set, so the default applies.
    /// </summary>
    [Export(typeof (ILiveDanteExpansionInitComponent))]
    internal sealed class ExpansionMadiConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private ExpansionMadiConnectionsAutoBuilder(OutlineContextBuilderType deviceDetector, LocalHostMadiConnectionFactory connectionFactory) 
            : base(deviceDetector, connectionFactory)
        {
        }

        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // The terminal depends only on the remote host ID.
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
