/*
 * Defines the A16.D16 driver as a thin subclass of the mixed-format stage box driver. Its
 * attributes declare the classification name and device specification, and its overrides supply
 * trace sources and turn off overheating announcements. The nested factory is bound to a
 * classification instance and builds one driver per host and index.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.MixedFormatStageBox.Driver.Construction;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.A16_D16.Driver
{
	[DeviceClassificationAttribute("A16.D16", false)]
	[DeviceSpecification(16, 16, new ushort[]
	{
		9,
		10,
		11,
		12
	}, false, 4, 4, true, 16, 16, 1, 2, 0, ImplementsRenraTroProtocol = true)]
	[DeviceContracts]
	public sealed class DeviceDriver : PRIRORA.MixedFormatStageBox.Driver.DeviceDriver
	{
		public DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
		{
		}

		// Both trace sources are static, so every driver instance shares them; the info source is
		// created at Information level.
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("A16_D16.Driver.DeviceDriver");

		private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("A16_D16.Driver.DeviceDriver(info)", SourceLevels.Information);

		public override SeverityTraceSource Trace
		{
			get
			{
				return DeviceDriver.trace;
			}
		}

		public override SeverityTraceSource InfoTrace
		{
			get
			{
				return DeviceDriver.infoTrace;
			}
		}

		public override bool ShouldAnnounceOverheating
		{
			get
			{
				return false;
			}
		}

		internal sealed class Factory : DriverFactory<DeviceDriver>
		{
			internal Factory(DeviceClassification deviceClassification) : base(deviceClassification)
			{
			}

			/// <summary>
			/// The host and index pass unchanged to the driver constructor.
			/// </summary>
			protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
			{
				return new DeviceDriver(host, indexOnHost);
			}
		}
	}
}
