/*
 * A Dante driver for generic devices that accepts any browsed device and takes its audio channel
 * counts from the capabilities in its pre-integration settings when those settings supply them,
 * otherwise from the base class. ApplyPreIntegrationSettings stores the capabilities, and the
 * count overrides read them later. Until settings that carry capabilities arrive, the counts come
 * from the base class. ConMon device hosting is left empty, and no messaging gateway is supplied.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace GenericDanteDevice
{
    [DeviceClassification(GenericDeviceClassification.ClassificationName, false)]
    [DeviceSpecification(
        MaxChannelCount, // Audio output channels
        MaxChannelCount, // Audio input channels
        0,               // Serial output channels
        0,               // Serial input channels
        0,               // GPO nodes
        0)]              // GPI nodes
    internal sealed class GenericDeviceDriver : DanteDeviceDriver
    {
        // Where possible, we use capabilities reported by the device to define our dynamic parameters.
        private const ushort MaxChannelCount = 512;
        /// <summary>
        /// Null until ApplyPreIntegrationSettings receives settings that implement
        /// IHasCapabilities. Later settings without capabilities leave the stored value unchanged.
        /// </summary>
        private Capabilities capabilities;

        public GenericDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericDanteDevice");
        /// <summary>
        /// Informational messages use a separate trace source set to SourceLevels.Information,
        /// apart from the general trace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        public override void BuildConMonDeviceHost()
        {
        }

        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            // A null result means this driver supplies no ConMon messaging gateway of its own.
            return null;
        }

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            var hasCapabilities = deviceSettings as IHasCapabilities;
            if (hasCapabilities != null)
            {
                capabilities = hasCapabilities.Capabilities;
            }
        }

        /// <summary>
        /// Always returns true, so browsed device properties are never used to reject a device.
        /// </summary>
        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            // Defined by Capabilities if available.
            return capabilities == null ? base.GetAudioInputCount() : (ushort)capabilities.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            // Defined by Capabilities if available.
            return capabilities == null ? base.GetAudioOutputCount() : (ushort)capabilities.NumOutputs;
        }
    }
}
