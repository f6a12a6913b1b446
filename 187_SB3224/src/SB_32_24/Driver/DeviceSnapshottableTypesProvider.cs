/*
 * Declares, through its attribute, the six parameter id enum types whose values take part in
 * snapshots, and exports that list for composition.
 */
using System.ComponentModel.Composition;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Snapshotting;

namespace SB_32_24.Driver
{
	[SnapshottableTypes(typeof(DeviceParameterId), typeof(AnalogueInputParameterId), typeof(AnalogueOutputParameterId), typeof(DigitalInputParameterId), typeof(DigitalOutputParameterId), typeof(ChannelSwitchInputParameterId))][Export(typeof(SnapshottableTypesProvider))]
	sealed class DeviceSnapshottableTypesProvider : SnapshottableTypesProvider {}
}
