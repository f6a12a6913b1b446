/*
 * Concrete driver class for the "ZenleLin SRC" classification. It takes its ownership-enable
 * handling from ActionLayoutEditorSerializer and adds only its own pair of trace sources.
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
    /// Declares 256 and 256 as the first two specification values and two power supplies.
    /// PageProviderEditorSerializer passes 512 for those two values and otherwise the same
    /// arguments.
    /// </summary>
    [DeviceSpecification(256, 256, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [ZenleLinDeviceContracts]
    [DeviceClassification("ZenleLin SRC", false)]
    internal sealed class DiskConverterEditorSerializer : ActionLayoutEditorSerializer
    {
        public DiskConverterEditorSerializer(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// There are two static sources: Trace for general output and InfoTrace created at
        /// Information level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");

        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }
    }
}
