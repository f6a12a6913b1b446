/*
 * Driver for the bridge device, built on PriroraDanteDeviceDriver and also hosting device
 * parameters through IHostsDeviceParameters. It supplies what the base and interface ask for: a
 * BridgeDiagnosticEventsBuilder for diagnostic events, parameter naming with the
 * "BlacklightIIBridge.Device." prefix and an empty suffix, and two static trace sources. The
 * nested Factory, registered by DriverComposer with the classification singleton, creates one
 * driver per host and index.
 */
namespace PRIRORA.BlacklightIIBridge.Driver
{
    using PRIRORA.BlacklightIIBridge.Annotations;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    using global::BlacklightIIBridge.Driver;

    [DeviceSpecification(0x100,
      0x100,
      0x00, 0, 0, 0,
      PsuCount = 2,
      ImplementsRenraTroProtocol = true)]
    [DeviceClassification("BLII Bridge", false)]
    [DeviceContracts]
    public class DeviceDriver : PriroraDanteDeviceDriver, IHostsDeviceParameters {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BlacklightIIBridge.Driver.DeviceDriver");
        /// <summary>
        /// The second source is created at Information level; both are static, so all drivers write
        /// to the same two sources.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("BlacklightIIBridge.Driver.DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);
        public DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost) {
            // The base constructor has already received host before this check runs.
            PriroraAssert.Assert(host != null);
        }

        /// <summary>
        /// Returns a new builder on each call, so the events it builds are bridge DiagnosticEvent
        /// objects.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder() {
            return new BridgeDiagnosticEventsBuilder();
        }

        /// <summary>
        /// These members are explicit interface implementations, reachable only through an
        /// IHostsDeviceParameters reference.
        /// </summary>
        bool IHostsDeviceParameters.CanBeWrittenTo {
            get {
                return true;
            }
        }

        Families IHostsDeviceParameters.Family {
            get {
                return Families.IODevice;
            }
        }

        string IHostsDeviceParameters.ParameterNamePrefix {
            get {
                return "BlacklightIIBridge.Device.";
            }
        }

        string IHostsDeviceParameters.ParameterNameSuffix {
            get {
                return string.Empty;
            }
        }

        public override SeverityTraceSource Trace {
            get {
                return trace;
            }
        }

        public override SeverityTraceSource InfoTrace {
            get {
                return infoTrace;
            }
        }

        internal sealed class Factory : ClassifiedDeviceDriverFactory<DeviceDriver> {
            internal Factory(DeviceClassification classification)
                : base(classification) {
            }

            /// <summary>
            /// Each call creates a separate driver for the given host and index.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) {
                return new DeviceDriver(host, indexOnHost);
            }
        }
    }
}
