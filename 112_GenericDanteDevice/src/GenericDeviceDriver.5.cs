/*
 * Drives a generic Dante device whose audio input and output counts can come from capabilities
 * carried in its settings. ApplyPreIntegrationSettings stores those capabilities, and the two
 * count overrides read them, falling back to the base counts while none are stored. The counts
 * therefore reflect the settings only after those settings have been applied.
 */
namespace GenericDanteDevice
{
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;

    [DeviceClassificationAttribute("Generic", false)]
    [DeviceSpecification(64, 64, 0, 0, 0, 0)]
	internal sealed class GenericDeviceDriver : DanteDeviceDriver
	{
		public GenericDeviceDriver(PRIRORA.IODevice.IHostsDevices project, ushort device, ResourceImporter outputDevice) : base(project, device, outputDevice)
		{
		}

		#region trace
		private static readonly PRIRORA.Severity.SeverityTraceSource severity = new PRIRORA.Severity.SeverityTraceSource("GenericDanteDevice", true);
		public override PRIRORA.Severity.SeverityTraceSource Trace
		{
            get { return severity; }
		}
		#endregion

        /// <summary>
        /// Null until settings implementing IHasCapabilities arrive; a later settings object
        /// without capabilities leaves the earlier value in place.
        /// </summary>
        private PRIRORA.NetworkTypes.IODevice.Capabilities capabilities;

        protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
        {
            base.ApplyPreIntegrationSettings(deviceSettings);

            PRIRORA.NetworkTypes.IODevice.IHasCapabilities optionalSettings = deviceSettings as PRIRORA.NetworkTypes.IODevice.IHasCapabilities;

            if (optionalSettings != null)
            {
                this.capabilities = optionalSettings.Capabilities;
            }
        }

        protected override ushort GetAudioInputCount()
        {
            // For example, stored capabilities with NumInputs of 16 give 16 here, whatever the
            // base count would be.
            return (this.capabilities == null) ? base.GetAudioInputCount() : (ushort)this.capabilities.NumInputs;
        }

        protected override ushort GetAudioOutputCount()
        {
            return (this.capabilities == null) ? base.GetAudioOutputCount() : (ushort)this.capabilities.NumOutputs;
        }
	}
}
