/*
 * Defines a device driver for the "SB 32.24 B" unit, a MEF-exported factory that builds it, and a
 * MEF-exported list of snapshottable parameter-id types. The driver passes its host, index and
 * resources to its base class and supplies its own trace source, audio IO builder and ownership
 * parameter. Its input-health wiring gathers the latching flags of every input and registers them
 * all on one logical-OR parameter. MEF creates the factory, which then creates one driver per host
 * index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Declares 32 as the first specification value and marks the unit as speaking the PRIRORA
	/// connection-monitoring protocol.
	/// </summary>
	[SB_32_24_Specification(32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true),
	 DeviceContracts,
	 DeviceClassification("SB 32.24 B", false)]
	internal sealed class DatabaseTypeBuilderType :MenuSerializerBuilderType<CompensatedDeviceParameterId>
	{
	    private static Func<StreamBuilderType, IEnumerable<LatchingFlagDeviceParameter>>  inputHealthFlagSelector;

		public DatabaseTypeBuilderType(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
			: base(host, indexOnHost, resources)
		{}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver", true);
		public override SeverityTraceSource Trace { get { return traceSource; } }

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() { return new EditorProviderBuilderType(Resources); }

		protected override LocalOwnershipStateDeviceParameter ConnectPackageAndClearCommand() =>
			GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalHardwareOwnership);

		public void CleanDeviceAndClearCommand(DeviceIOCollection ioCollection)
		{
			IEnumerable<StreamBuilderType> inputs = ioCollection.Inputs.Cast<StreamBuilderType>();
			// The static delegate is created on the first call and reused afterwards, so later
			// calls skip a new method-group conversion.
			inputHealthFlagSelector = inputHealthFlagSelector ?? GetInputHealthFlags;
			// Flattens each input's flags into one array: two inputs with three flags each give
			// six trackers, and no inputs give an empty array. Cast throws here if any input is
			// not a StreamBuilderType.
			BoolDeviceParameter<bool>[] trackers = inputs.SelectMany(inputHealthFlagSelector).ToArray<BoolDeviceParameter<bool>>();
			GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.SampleRateHzInputHealthStatus).RegisterSwitchParameters(trackers);
        }

		private static IEnumerable<LatchingFlagDeviceParameter> GetInputHealthFlags(StreamBuilderType input)
			=> input.InsertDockingPaneAndClearCommand;

        [Export(typeof(DeviceDriverFactory))]
	    internal sealed class DeviceFactory : DiskBuilderType<DatabaseTypeBuilderType>
		{
			/// <summary>
			/// MEF calls this private constructor and supplies the classification export.
			/// </summary>
			[ImportingConstructor]
			private DeviceFactory(SB_32_24_B_DeviceClassification classification)
				: base(classification)
			{ }

			protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
				=> new DatabaseTypeBuilderType(host, indexOnHost, lastSyncObject);
		}
	}

	/// <summary>
	/// Names six parameter-id types to MEF as types whose values can be snapshotted.
	/// </summary>
	[Export(typeof(SnapshottableTypesProvider))]
	[SnapshottableTypes(typeof(DeviceParameterId),
						typeof(AnalogueInputParameterId),
						typeof(AnalogueOutputParameterId),
						typeof(DigitalInputParameterId),
						typeof(DigitalOutputParameterId),
						typeof(ChannelSwitchInputParameterId))]
	internal sealed class SnapshottableTypesProviderImpl : SnapshottableTypesProvider {}
}
