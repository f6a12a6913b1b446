/*
 * Describes the engine's internal MADI connectors as a MadiIoRange, using the console's sample
 * rate status and a default TDM scheme. Each connector becomes a RouterCardHost that shares the
 * stored environment.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using System.Linq;


namespace PRIRORA.LocalIO
{
    internal sealed class InternalMadiIoRange : MadiIoRange
    {
        private readonly IEnvironment environment;


        public InternalMadiIoRange(IEnvironment environment) :
            base(AudioEngine.InternalMadiConnectorIndices, ConsoleSampleRateStatus.Instance, default(TdmScheme))
        {
            this.environment = environment;
        }


        public RouterCardHost[] CreateRouterCardHosts()
        {
            // Select passes each connector with its zero-based position, which becomes the host
            // index, so the hosts come out in connector order.
            return MadiConnectors.Select(CreateRouterCardHost).ToArray();
        }
        private RouterCardHost CreateRouterCardHost(
            MadiConnector connector,
            int index)
        {
            return new RouterCardHost(index, environment, connector);
        }
    }
}
