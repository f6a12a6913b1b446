/*
 * Drives a Dante device of the Generic classification, which accepts any browsed device and takes
 * its audio input and output counts from the settings' capabilities when they are supplied.
 * ApplyPreIntegrationSettings stores those capabilities, and the two count overrides read the
 * stored value, falling back to the base counts while it is null. Trace output goes to two static
 * trace sources that every instance shares.
 */
namespace GenericDanteDevice
{
	using PRIRORA.Severity;
	using PRIRORA.IODevice;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.ValueTypes;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Ties the driver to the classification through its name constant and limits inputs and
	/// outputs to 512 channels each.
	/// </summary>
	[DeviceClassification(GenericDeviceClassification.ClassificationName, false)]
	[DeviceSpecification(maximumInputs: MaximumAudioIOChannels, maximumOutputs: MaximumAudioIOChannels)]
	internal sealed class GenericDeviceDriver : DanteDeviceDriver
	{
		// Maximum number of audio channels (input or output)
		const ushort MaximumAudioIOChannels = 512;

		// Created in ApplyPreIntegrationSettings.
		Capabilities capabilities; // channels

		public GenericDeviceDriver(IHostsDevices host, ushort indexOnHost)
		: base(host, indexOnHost)
		{
			PriroraAssert.Assert(host != null);
		}

		#region Trace/Traces

		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GenericDanteDevice");
		static readonly SeverityTraceSource infoTraceSource = new SeverityTraceSource("GenericDanteDevice(info)", System.Diagnostics.SourceLevels.Information);

		public override SeverityTraceSource Trace
		{ get { return traceSource; } }

		public override SeverityTraceSource InfoTrace
		{ get { return infoTraceSource; } }
		#endregion

		#region DanteDeviceDriver overrides
		protected override void ApplyPreIntegrationSettings(DeviceSettings deviceSettings)
		{
			base.ApplyPreIntegrationSettings(deviceSettings);

			// Settings that do not implement IHasCapabilities leave the stored capabilities
			// unchanged, which means null if none were ever found.
			var settingsWithCapabilities = deviceSettings as IHasCapabilities;
			if (settingsWithCapabilities != null)
				capabilities = settingsWithCapabilities.Capabilities;
		}

		protected override bool IsCompatibleWithBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
		{
			// The browse data is ignored for this device.
			return true;
		}

		protected override ushort GetAudioInputCount()
		{
			// The count is narrowed to ushort with a cast; with no capabilities, the base count is
			// used.
			return capabilities == null ? base.GetAudioInputCount() : (ushort)capabilities.NumInputs;
		}

		protected override ushort GetAudioOutputCount()
		{
			// Mirrors the input count: stored capabilities take precedence over the base count.
			return capabilities == null ? base.GetAudioOutputCount() : (ushort)capabilities.NumOutputs;
		}
		#endregion
	}
}
