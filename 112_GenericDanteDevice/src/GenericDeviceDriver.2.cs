/*
 * Drives any Dante device as a generic device: it accepts every browsed device and takes its audio
 * input and output counts from capabilities carried in its settings. ApplyPreIntegrationSettings
 * stores those capabilities when the settings object offers them, and the two count overrides read
 * them afterwards. The counts therefore reflect the settings only once that method has run. Until
 * then, or when the settings carry no capabilities, the counts come from the base driver. The
 * ConMon device host is left unbuilt and no ConMon messaging gateway is supplied.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace GenericDanteDevice
{
    [DeviceClassification("Generic", false)]
    [DeviceSpecification(512, 512, 0, 0, 0, 0)]
    internal sealed class GenericDeviceDriver : DanteDeviceDriver
    {
        private const ushort MaxChannelCount = 512;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericDanteDevice");

        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);

        /// <summary>
        /// Stays null until settings that implement IHasCapabilities are applied, and a null value
        /// sends both count methods to the base class.
        /// </summary>
        private Capabilities capabilities;

        public GenericDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        public override SeverityTraceSource Trace { get { return trace; } }
        public override SeverityTraceSource InfoTrace { get { return infoTrace; } }

        public override void BuildConMonDeviceHost() { }

        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            return null;
        }

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            // Settings without IHasCapabilities leave any previously stored capabilities unchanged
            // rather than clearing them.
            var hasCapabilities = deviceSettings as IHasCapabilities;
            if (hasCapabilities != null)
            {
                capabilities = hasCapabilities.Capabilities;
            }
        }

        /// <summary>
        /// Returning true means no browsed-device property can rule out a match for this driver.
        /// </summary>
        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            return capabilities == null ? base.GetAudioInputCount() : (ushort)capabilities.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            return capabilities == null ? base.GetAudioOutputCount() : (ushort)capabilities.NumOutputs;
        }
    }
}
