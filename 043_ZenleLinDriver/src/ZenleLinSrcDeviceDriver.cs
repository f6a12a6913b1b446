using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// Half the channel count of the ZenleLin driver, 256 each way, with the same 12 and 12 counts,
    /// two PSUs and the RenraTro protocol.
    /// </summary>
    [DeviceSpecification(256, 256, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [DeviceClassification("ZenleLin SRC", false)]
    [ZenleLinDeviceContracts]
    internal sealed class ZenleLinSrcDeviceDriver : ZenleLinDeviceDriverBase
    {
        /// <summary>
        /// Unlike the other variant this constructor is public.
        /// </summary>
        public ZenleLinSrcDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("ZenleLin.Driver.ZenleLinSrcDeviceDriver");

        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource(
            "ZenleLin.Driver.ZenleLinSrcDeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return InfoTraceSource; }
        }
    }
}
