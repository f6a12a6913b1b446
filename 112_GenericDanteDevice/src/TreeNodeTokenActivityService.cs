using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace GenericDanteDevice
{
    /// <summary>
    /// The <see cref="DeviceSpecificationAttribute"/> wants the values to be set, but we don't actually know them yet,
    ///   so the audio channel counts are set to the maximum here and the rest are zero.
    /// </summary>
    [DeviceSpecification((ushort)TreeNodeTokenActivityService.AudioChannels, (ushort)TreeNodeTokenActivityService.AudioChannels, 0, 0, 0, 0)]
    [DeviceClassification(ConnectionDictionaryActivityService.ODeviceName, false)]
    sealed class TreeNodeTokenActivityService : DanteDeviceDriver
    {
        /// <summary>
        /// Used only in the specification attribute as the upper bound; real counts come from
        /// settings or the device at runtime.
        /// </summary>
        private const ushort AudioChannels = 512;

        #region instance vars
        private Capabilities _capabilities;
        #endregion

        #region constructor
        public TreeNodeTokenActivityService(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
            : base(host, indexOnHost, resources)
        {
            // Checked here because the base constructor has already been handed the host before
            // this runs.
            PriroraAssert.Assert(host != null);
        }
        #endregion

        #region tracing
        static readonly SeverityTraceSource Trace_ = new SeverityTraceSource("GenericDanteDevice");

        static readonly SeverityTraceSource InfoTrace_ =
            new SeverityTraceSource("GenericDanteDevice(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace { get { return Trace_; } }
        public override SeverityTraceSource InfoTrace { get { return InfoTrace_; } }
        #endregion

        /// <summary>
        /// Get the capability information from the settings here.
        /// </summary>
        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            IHasCapabilities c = deviceSettings as IHasCapabilities;
            // Settings that don't carry capabilities leave the previous value in place, so counts
            // set by an earlier call are not cleared here.
            if (c != null) _capabilities = c.Capabilities;
        }

        /// <summary>
        /// Is this compatible with a device that joined the network?  In this case, anything will do.
        /// </summary>
        protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Accepting every browsed device means this driver matches anything on the network,
            // including devices another family may also claim.
            return true;
        }

        #region If we've been configured with explicit channel counts, use them instead of what the device advertises
        protected override ushort GetAudioInputCount()
        {
            // The cast keeps only the low 16 bits, so a configured count above 65535 wraps instead
            // of failing; a null capabilities object falls back to what the device advertises.
            return _capabilities == null ? base.GetAudioInputCount() : (ushort)_capabilities.NumInputs;
        }
        protected override ushort GetAudioOutputCount()
        {
            return _capabilities == null ? base.GetAudioOutputCount() : (ushort)_capabilities.NumOutputs;
        }
        #endregion
    }
}
