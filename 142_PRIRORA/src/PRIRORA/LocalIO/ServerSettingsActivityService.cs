/*
 * Turns the audio engine's internal MADI connectors into router card hosts. The base range gets
 * the connector indices, the sample rate status and a default TDM scheme. LoadActivity then wraps
 * each connector, together with its position and the stored environment, in a new host.
 */
using JetBrains.Annotations;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.AudioEngineLib;

namespace PRIRORA.LocalIO
{
    [PublicAPI]
    internal sealed class ServerSettingsActivityService : MadiIoRange
    {
        #region Fields

        private readonly IEnvironment environment;

        #endregion Fields

        #region Constructors - Implementations

        public ServerSettingsActivityService([NotNull] IEnvironment environment, [NotNull] ConsoleSampleRateStatus sampleRateStatus)
            : base(AudioEngine.InternalMadiConnectorIndices, sampleRateStatus, default(TdmScheme))
        {
            this.environment = environment;
        }

        #endregion Constructors - Implementations

        [NotNull]
        public RouterCardHost[] LoadActivity()
        {
            // This Select overload supplies each connector's 0-based position as the host index,
            // and each call creates new hosts.
            return MadiConnectors.Select(CreateRouterCardHost).ToArray();
        }

        [NotNull]
        private RouterCardHost CreateRouterCardHost([NotNull] MadiConnector madiConnector, int index)
        {
            return new RouterCardHost(index, environment, madiConnector);
        }
    }
}
