/*
 * Adapts TdmConnectionsAutoBuilder as an init component whose only change is how the remote TDM
 * terminal is found: given a remote host id, it builds that host's MADI terminal.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Madi;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// No PartCreationPolicy is set, so the MEF default Any applies and importers decide whether
    /// they get a shared instance.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeTdmConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeTdmConnectionsAutoBuilder(ConfiguredLiveDanteExpansionDetector deviceDetector, LocalHostMadiConnectionFactory madiConnectionFactory) 
            : base(deviceDetector, madiConnectionFactory)
        {
        }

        protected override Terminal GetRemoteTdmTerminal(PRIRORA.SolraLor.HostID remoteDeviceHostId)
        {
            // The terminal depends only on the passed id; no field or state of this class is used.
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
