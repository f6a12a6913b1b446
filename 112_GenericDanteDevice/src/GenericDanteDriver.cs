/*
 * Drives any Dante device, accepting every browsed device and reporting audio channel counts from
 * device capabilities when they are available. Pre-integration stores the capabilities from the
 * device settings, and the input and output count overrides read them. Until then, or if the
 * settings carry no capabilities, the counts come from the base driver. All instances share two
 * static trace sources.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace GenericDanteDevice
{
    /// <summary>
    /// Specific driver for a Dante Device.
    /// </summary>
    [DeviceSpecification(MaxChannelCount, MaxChannelCount, 0, 0, 0, 0)]
    [DeviceClassification("Generic", false)]
    internal sealed class GenericDanteDriver : DanteDeviceDriver
    {
        /// <summary>
        /// Serves as both the input and output maximum in the DeviceSpecification attribute.
        /// </summary>
        private const ushort MaxChannelCount = 512;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericDanteDevice");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);
        /// <summary>
        /// Stays null until settings implementing IHasCapabilities arrive, and null sends both
        /// count methods to the base.
        /// </summary>
        private Capabilities capabilities;

        public GenericDanteDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            // Settings without capabilities keep any value stored earlier instead of clearing it.
            if (deviceSettings is IHasCapabilities hasCapabilities)
            {
                capabilities = hasCapabilities.Capabilities;
            }
        }

        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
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
