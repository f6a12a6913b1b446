namespace PRIRORA.GPIO32.Driver
{
	using SolteRen;

	using global::PRIRORA.NetworkTypes.IODevice;

	using global::PRIRORA.MixedFormatStageBox.Annotations;
	using global::PRIRORA.MixedFormatStageBox.Driver;
	using global::PRIRORA.MixedFormatStageBox.Driver.Construction;

	using global::PRIRORA.Severity;

	/// <summary>
	/// Dante IO Device driver.
	/// </summary>
	[
		DeviceClassificationAttribute("GPIO32", false),
		DeviceSpecificationAttribute(
			0,
			0,
			new ushort[] { },
			false,
			32,
			32,
			true,
			0,
			0,
			1,
			2,
			0,
			ImplementsRenraTroProtocol = true),
		DeviceContracts
	]
	public sealed class DeviceDriver : MixedFormatStageBox.Driver.DeviceDriver
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceDriver"/> class.
		/// </summary>
		/// <param name="host">The parent host.</param>
		/// <param name="indexOnHost">The index on the host.</param>
		public DeviceDriver(IODevice.IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
		{
		}

		// Static so every driver instance shares one trace source, created once per process under
		// this name.
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GPIO32.Driver.DeviceDriver");

		// Separate source fixed at Information level, so informational messages are governed apart
		// from the main trace's level.
		private static readonly SeverityTraceSource informationTraceSource = new SeverityTraceSource("GPIO32.Driver.DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

		/// <inheritdoc/>
		public override SeverityTraceSource Trace => traceSource;

		/// <inheritdoc/>
		public override SeverityTraceSource InfoTrace => informationTraceSource;

		/// <inheritdoc/>
		public override bool ShouldAnnounceOverheating => false;

		/// <summary>
		/// Factory for creating <see cref="DeviceDriver"/>.
		/// </summary>
		internal sealed class DeviceDriverFactory : DriverFactory<DeviceDriver>
		{
			/// <summary>
			/// The classification passed here is what the base factory is keyed on; callers must
			/// pass the GPIO32 classification.
			/// </summary>
			internal DeviceDriverFactory(DeviceClassification classification)
				: base(classification)
			{
			}

			protected override IODevice.DeviceDriverBase CreateDevice(IODevice.IHostsDevices host, ushort indexOnHost)
			{
				// A fresh driver is built for each host and index pair; nothing is cached here.
				return new DeviceDriver(host, indexOnHost);
			}
		}
	}
}
