/*
 * Sets up the MADI range from the audio engine's internal connector, lock-status and
 * redundancy-status indices, the console sample-rate status and the interleaved-ports TDM scheme.
 * It then turns each MADI connector into a RouterCardHost that shares one device environment.
 */
namespace LocalIO
{
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;

    using PRIRORA.IODevice;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.ConsoleIO;

    using PRIRORA.LocalIO;

    sealed class MadiSubsystem : MadiIoRange
    {
        readonly IEnvironment            m_deviceEnvironment;

        public MadiSubsystem(IEnvironment deviceEnvironment)
            : base(AudioEngine.InternalMadiConnectorIndices, AudioEngine.InternalLockStatusIndices,
                   AudioEngine.InternalRedundancyStatusIndices, ConsoleSampleRateStatus.Instance, TdmScheme.InterleavedPorts)
        {
            m_deviceEnvironment = deviceEnvironment;
        }

        public RouterCardHost[] CreateRouterCardHosts()
        {
            // The index overload of Select passes each connector's position in MadiConnectors as
            // connectorIndex, so hosts get router card indices 0, 1, 2 in connector order,
            // separate from connector.Index.
            return MadiConnectors
                .Select(CreateRouterCardHost)
                .ToArray();
        }

        RouterCardHost CreateRouterCardHost(MadiConnector connector,
                                       int connectorIndex)
        {
            return new RouterCardHost(connectorIndex, m_deviceEnvironment, connector);
        }
    }
}
