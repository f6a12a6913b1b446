/*
 * Holds the local host environment and the dual-domain protocols, and passes both to a device's
 * terminal streams builder to get all of that device's streams as an array.
 */
namespace PRIRORA.DualDomainRouting
{
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.RoutingEngine.Streaming;
    using UtilsLib;

    public class StreamsBuilder
    {
        private readonly ISpecifiesDualDomainProtocols _dualDomainProtocols;
        private readonly ISpecifiesLocalHostEnvironment _localHostEnvironment;

        public StreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment, ISpecifiesDualDomainProtocols dualDomainProtocols)
        {
            // Both dependencies are asserted at construction, so BuildStreamsAtDanteDevice can use
            // them without checks.
            PriroraAssert.Assert(localHostEnvironment != null, "StreamsBuilder: localHostEnvironment is null");
            PriroraAssert.Assert(dualDomainProtocols != null, "StreamsBuilder: dualDomainProtocols is null");
            _localHostEnvironment = localHostEnvironment;
            _dualDomainProtocols = dualDomainProtocols;
        }

        public Stream[] BuildStreamsAtDanteDevice(DeviceTerminalStreamsBuilder deviceStreamsBuilder)
        {
            PriroraAssert.Assert(deviceStreamsBuilder != null, "BuildStreamsAtDanteDevice: deviceStreamsBuilder is null");
            // Whatever BuildAllStreams yields is collected into a new array.
            return deviceStreamsBuilder.BuildAllStreams(_localHostEnvironment, _dualDomainProtocols).ToArray();
        }
    }
}
