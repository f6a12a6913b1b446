/*
 * Drives a Generic-model Dante device that accepts any browsed device and takes its audio channel
 * counts from capability data in its settings. ApplyPreIntegrationSettings stores those
 * capabilities, and GetAudioInputCount and GetAudioOutputCount then read them. Until capabilities
 * are stored, both counts come from the base class.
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
    /// <summary>
    /// Uses the same constant as GenericDanteDeviceClassification, so the driver and the
    /// classification always carry the same model name.
    /// </summary>
    [DeviceClassification(GenericDanteDeviceClassification.TheModelName, false)]
    [DeviceSpecification(MaxChannels, MaxChannels, 0, 0, 0, 0)]
    internal sealed class GenericDanteDeviceDriver : DanteDeviceDriver
    {
        private const ushort MaxChannels = 512;
        /// <summary>
        /// Null until settings that implement IHasCapabilities have been applied.
        /// </summary>
        private Capabilities capabilities;

        public GenericDanteDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        /// <summary>
        /// These fields are static, so every driver instance writes to the same two trace sources.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GenericDanteDevice");
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return InfoTraceSource; }
        }

        public override void BuildConMonDeviceHost()
        {
        }

        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            return null;
        }

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);
            // If the settings do not implement IHasCapabilities, the field keeps its earlier
            // value. The counts then come from the last capabilities stored, or from the base
            // class if none were ever stored.
            var hasCapabilities = deviceSettings as IHasCapabilities;
            if (hasCapabilities != null)
            {
                capabilities = hasCapabilities.Capabilities;
            }
        }

        /// <summary>
        /// Every browsed device is accepted, and its properties are not checked.
        /// </summary>
        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            // With no stored capabilities, the base class supplies the count.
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
