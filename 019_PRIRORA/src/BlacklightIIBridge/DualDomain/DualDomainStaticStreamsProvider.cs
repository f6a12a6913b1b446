using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Leverages Tempest Dante Base IODevice's <see cref="StaticStreamsProvider"/>.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesStaticStreams))]
	internal sealed class DualDomainStaticStreamsProvider : StaticStreamsProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DualDomainStaticStreamsProvider"/> class.
		/// </summary>
		/// <param name="deviceClassification">
		/// The device classification.
		/// </param>
		/// <param name="streamsBuilder">
		/// The dual domain proxy stream builder.
		/// </param>
		/// <param name="providesDualDomainDevices">
		/// A reference to the <see cref="IProvidesDualDomainDevices"/> instance.
		/// </param>
		[ImportingConstructor]
		private DualDomainStaticStreamsProvider(DeviceClassification deviceClassification,
			MemoryQueue streamsBuilder,
			IProvidesBlacklightBridgeDualDomainDevices providesDualDomainDevices)
		: base(deviceClassification, streamsBuilder, providesDualDomainDevices)
		{
		}

		/// <summary>
		/// Builds the device terminal streams builder.
		/// </summary>
		/// <param name="danteDeviceDriver">
		/// The dante device driver.
		/// </param>
		/// <param name="dualDomainDeviceConfiguration">
		/// The device configuration data.
		/// </param>
		/// <returns>
		/// The configured <see cref="DeviceTerminalStreamsBuilder"/> instance.
		/// </returns>
		protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
			DanteDeviceDriver danteDeviceDriver,
			ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
		{
			// This override is what makes the base provider build streams on the host's control
			// terminal rather than its default choice.
			return new DualDomainDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
		}
	}
}
