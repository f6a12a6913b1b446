/*
 * Defines the device driver that the factory builds. Its constructor passes host, index and
 * resource importer to the DanteDeviceDriver base, then calls EditSolutionAndTestStream once.
 * Trace output goes through one static source shared by every instance.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver
{
    [DeviceSpecification(64, 64, 0, 0)]
    [DeviceClassification("Live Dante Expansion", false)]
    internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        /// <summary>
        /// Static, so every driver instance writes to this same trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver", true);

        public LiveDanteExpansionDeviceDriver(ActionCollectionRegistryTree host, ushort indexOnHost, ResourceImporter resourceImporter)
            : base(host, indexOnHost, resourceImporter)
        {
            EditSolutionAndTestStream();
        }

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }
    }
}
