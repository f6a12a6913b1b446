using System;
using System.Diagnostics ;
using PRIRORA.TempestDante.IODevice ;
using PRIRORA.TempestDante.IODevice.Construction ;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity ;
using PRIRORA.IODevice ;
using PRIRORA.NetworkTypes.IODevice ;

namespace GenericDanteDevice {
    // -------------------------------------------------------------------------
    /// <summary>DanteDeviceDriver implementation for GenericDanteDevice.</summary>
    /// <remarks>Device specific callbacks when supported by this framework refer to
    /// protected virtual methods which may be overridden here.</remarks>
    [DeviceClassification("Generic", false)]
    [DeviceSpecification(512, 512, 0, 0, 0, 0)]
    internal sealed class PackageServiceDriveConverter : DanteDeviceDriver {
        private const ushort DefaultChannelCount = 512;
        // ---------------------------------------------------------------------
        /// <summary>Default ctor.</summary>
        /// <param name="host">Host to which the device belongs.</param>
        /// <param name="index">Which spot the device occupies on the host.  The first device is indexed at 0.</param>
        public PackageServiceDriveConverter(
            IHostsDevices   host,
            ushort          index
        ) : base(host, index) {
            // A null host fails here at construction rather than later, when the driver first uses
            // it.
            PriroraAssert.Assert(null != host) ;
        }
        // ---------------------------------------------------------------------
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericDanteDevice");

        /// <summary>
        /// This second source is fixed at Information level, so informational output can be read
        /// apart from the main trace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("GenericDanteDevice(info)",
                                                                                        SourceLevels.Information);

        // ---------------------------------------------------------------------
        /// <summary>The trace source of this device's driver.</summary>
        public override SeverityTraceSource Trace {
            get { return trace; }
        }
        public override SeverityTraceSource InfoTrace {
            get { return infoTrace; }
        }

        /// <summary>Builds no ConMon device host.</summary>
        public override void BuildConMonDeviceHost() {
        }
        /// <summary>No ConMon messaging gateway is provided.</summary>
        /// <param name="environment"> The environment. </param>
        /// <returns>Always null.</returns>
        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment) {
            return null;
        }
        // ---------------------------------------------------------------------
        /// <summary>Applies the pre-integration settings and keeps the device's capabilities when the settings supply them.</summary>
        protected override void ApplyPreIntegrationSettings(
            DeviceSettings deviceSettings
        ) {
            // The base settings are applied first, so the capabilities are only taken after the
            // base class has handled the same settings.
            base.ApplyPreIntegrationSettings(deviceSettings);
            // Settings without capabilities leave any earlier capabilities in place, and the base
            // channel counts are used until some are set.
            if (deviceSettings is IHasCapabilities) {
                var v2Settings = (IHasCapabilities) deviceSettings;
                m_activeCapabilities = v2Settings.Capabilities;
            }
        }
        // ---------------------------------------------------------------------
        /// <summary>Device compatibility callback.</summary>
        /// <param name="browsedDeviceProperties">Browsed device properties.</param>
        /// <returns>true</returns>
        protected override bool IsCompatibleWithBrowsedDevice(
                BrowsedDeviceProperties browsedDeviceProperties
        ) {
            // Every browsed device is accepted whatever its properties, so any discovered device
            // can be bound to this driver.
            return true;
        }
        // ---------------------------------------------------------------------
        /// <summary>Device specific callback to return the number of input channels.</summary>
        protected override ushort GetAudioInputCount() {
            // Without capabilities the base count is used, which the class attribute sets to 512
            // inputs.
            if (m_activeCapabilities == null) {
                return base.GetAudioInputCount();
            }
            // The cast keeps only the low 16 bits, so a count above 65535 wraps; for example,
            // 65536 becomes 0.
            return (ushort) m_activeCapabilities.NumInputs;
        }
        // ---------------------------------------------------------------------
        /// <summary>Device specific callback to return the number of output channels.</summary>
        protected override ushort GetAudioOutputCount() {
            // Without capabilities the base count is used, which the class attribute sets to 512
            // outputs.
            if (m_activeCapabilities == null) {
                return base.GetAudioOutputCount();
            }
            // As with the inputs, the cast wraps any count above 65535.
            return (ushort) m_activeCapabilities.NumOutputs;
        }
        /// <summary>The capabilities taken from the pre-integration settings.</summary>
        private Capabilities m_activeCapabilities;
        // ---------------------------------------------------------------------
    }
    /// <summary>An example of DeviceClassification</summary>
    internal sealed class VectorHelperDriveConverter : DanteDeviceClassification {
        /// <summary>
        /// This name must match the name in the DeviceClassification attribute on the driver class.
        /// </summary>
        public const string ClassificationName = "Generic";
        public VectorHelperDriveConverter() : base(ClassificationName) {
            }
    }

    internal class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str)  {
        }
    }
}
