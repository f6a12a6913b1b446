/*
 * Implements a Dante device driver that accepts any browsed device and takes its audio input and
 * output counts from capabilities carried in pre-integration settings. ApplyPreIntegrationSettings
 * stores those capabilities in a field, and the count methods read that field later. The settings
 * must therefore be applied before the counts are read for the capabilities to override the base
 * values. Until capabilities are stored, both counts fall back to the base driver.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace GenericDanteDevice
{
    /// <summary>Represents a generic Dante device.</summary>
    [DeviceClassification(GenericDeviceClassification.Manufacturer, false)]
    [DeviceSpecification(MaxInputs, MaxInputs, 0, 0, 0, 0)]
    internal sealed class GenericDeviceDriver : DanteDeviceDriver
    {
        // Constants
        private const ushort MaxInputs = 512;

        // Fields
        private Capabilities capabilities;
        
        /// <summary>Constructor.</summary>
        public GenericDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GenericDanteDevice");
        public override SeverityTraceSource Trace => traceSource;
        /// <summary>
        /// This separate source is fixed at Information level and exposed as InfoTrace; both
        /// sources are static, so every driver instance shares them.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);
        public override SeverityTraceSource InfoTrace => infoTrace;

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            // Settings that do not implement IHasCapabilities leave any previously stored
            // capabilities unchanged.
            if (deviceSettings is IHasCapabilities capabilitiesDeviceSettings)
            {
                capabilities = capabilitiesDeviceSettings.Capabilities;
            }
        }

        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Since this is our generic one, we are compatible with everything, even if the feature set
            // isn't correct
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            // Null means ApplyPreIntegrationSettings has not yet stored capabilities.
            if (capabilities == null)
            {
                return base.GetAudioInputCount();
            }

            return (ushort)capabilities.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            if (capabilities == null)
            {
                return base.GetAudioOutputCount();
            }

            return (ushort)capabilities.NumOutputs;
        }
    }
}
