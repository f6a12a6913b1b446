/*
 * Wraps the audio engine's internal MADI connectors as an IO range that uses the console
 * sample-rate status and an undefined TDM scheme, and turns each connector into a RouterCardHost
 * that shares the stored environment.
 */
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;
using LocalIO = PRIRORA.LocalIO;
using PRIRORA.RouterCard.Engine.Hardware;
using PRIRORA.AudioEngineLib;

namespace PRIRORA.LocalIO.Emulator
{
    internal sealed class InternalMadiIoRange : MadiIoRange
    {
        readonly IEnvironment environment;

        public InternalMadiIoRange(IEnvironment environment)
            : base(AudioEngine.InternalMadiConnectorIndices, ConsoleSampleRateStatus.Instance, TdmScheme.Undefined)
        {
            this.environment = environment;
        }

        public RouterCardHost[] CreateRouterCardHosts()
        {
            // Creates one host per connector, in connector order, and uses the position as the
            // host index, so the first connector gets index 0.
            return MadiConnectors
                .Select((connector, index) => CreateRouterCardHost(connector, index))
                .ToArray();
        }

        RouterCardHost CreateRouterCardHost(MadiConnector connector, int index)
        {
            return new RouterCardHost(index, environment, connector);
        }
    }
}
