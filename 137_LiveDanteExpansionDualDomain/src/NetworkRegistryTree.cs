/*
 * Exports a TdmConnectionsAutoBuilder as an ILiveDanteExpansionInitComponent. Its imported device
 * detector and local-host MADI connection factory go to the base unchanged.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.BulkIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.Madi;

    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class NetworkRegistryTree : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private NetworkRegistryTree(
            AspectConverterRegistryTree deviceDetector,
            LocalHostMadiConnectionFactory madiConnectionFactory)
            : base(deviceDetector, madiConnectionFactory)
        {
        }

        /// <summary>
        /// Gives the base the remote end of a TDM connection. It builds a MADI terminal at the
        /// device with the given host ID, using HostExtensions through its fully qualified name.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return PRIRORA.LiveDanteExpansion.DualDomain.HostExtensions.BuildMadiTerminalAtLiveDanteExpansionDevice(remoteDeviceHostId);
        }
    }
}
