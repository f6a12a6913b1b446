/*
 * Driver for a Dante device of any model: it accepts every browsed device and reports audio
 * channel counts from capabilities supplied in the settings. ApplyPreIntegrationSettings stores
 * those capabilities. The count getters read them and fall back to the base class when none were
 * given, so the counts they report depend on that call having run first.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace GenericDanteDevice
{
    [DeviceSpecification(
        audioInputCount : MaxAudioChannelCount,
        audioOutputCount : MaxAudioChannelCount,
        serialChannelCount : 0,
        audioEncoderCount : 0,
        audioDecoderCount : 0,
        serialTunnelCount : 0)]
    [DeviceClassification("Generic")]
    sealed class GenericDanteDeviceDriver : DanteDeviceDriver
    {
        //  These are the absolute limits. The actual limits will be set at run time the configuration file.
        const ushort MaxAudioChannelCount = 512;

        /// <summary>
        /// Null until ApplyPreIntegrationSettings receives settings implementing IHasCapabilities;
        /// while null, both count getters defer to the base class.
        /// </summary>
        Capabilities capabilities;

        public GenericDanteDeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resourceImporter)
            : base(host, indexOnHost, resourceImporter)
        {
            PriroraAssert.Assert(host!=null);
        }

        /// <summary>
        /// One trace source shared by every instance of this driver.
        /// </summary>
        static readonly SeverityTraceSource source = new SeverityTraceSource("GenericDanteDevice");

        public override SeverityTraceSource Trace
        {
            get { return source; }
        }

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            // Settings of another type leave any capabilities stored by an earlier call in place
            // rather than clearing them.
            var configuration = deviceSettings as IHasCapabilities;
            if (configuration != null)
            {
                capabilities = configuration.Capabilities;
            }
        }

        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Accepts every browsed device regardless of its properties, since this driver is not
            // tied to one model.
            return true;
        }

        protected override ushort GetAudioInputCount()
        {
            if (capabilities == null)
                return base.GetAudioInputCount();
            else
                return (ushort)capabilities.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            if (capabilities == null)
                return base.GetAudioOutputCount();
            else
                return (ushort)capabilities.NumOutputs;
        }
    }
}
