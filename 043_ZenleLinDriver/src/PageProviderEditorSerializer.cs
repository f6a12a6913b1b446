/*
 * Concrete driver class for the "ZenleLin" classification. Besides its own trace sources, it
 * overrides the diagnostic events builder so that events are built through
 * AddinDictionaryEditorSerializer. DiskConverterEditorSerializer leaves that builder to its base
 * class.
 */
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Diagnostics;

namespace ZenleLin.Driver
{
    /// <summary>
    /// The arguments match the SRC driver's specification except for 512 in place of 256 as the
    /// first two values.
    /// </summary>
    [DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [DeviceClassification("ZenleLin", false)]
    [ZenleLinDeviceContracts]
    internal sealed class PageProviderEditorSerializer : ActionLayoutEditorSerializer
    {
        internal PageProviderEditorSerializer(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// Each call returns a fresh builder, which creates plain DiagnosticEvent objects.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new AddinDictionaryEditorSerializer();
        }
    }
}
