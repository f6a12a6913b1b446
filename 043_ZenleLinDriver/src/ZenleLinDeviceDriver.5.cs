using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace ZenleLin.Driver
{
    /// <summary>
    ///     Class representing a ZenleLin device.
    /// </summary>
    [ZenleLinDeviceContracts]
    [DeviceSpecification(512, 512, 12, 12, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [DeviceClassification("ZenleLin", false)]
    internal sealed class ZenleLinDeviceDriver : DanteDeviceDriver<DeviceParameterId>
    {
        /// <summary>
        /// Adds nothing of its own; host, index and resources go straight to the base driver.
        /// </summary>
        internal ZenleLinDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
        }

        /// <summary>
        /// One trace source per driver type, shared by all ZenleLin device instances; the name is
        /// the category shown in trace output.
        /// </summary>
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver", true);

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// Overridden so the base driver builds this model's GPI channels through
        /// GpiChannelsBuilder with the same resources it received.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new GpiChannelsBuilder(resources);
        }
    }
}
