/*
 * Exports to MEF a provider with no body, whose attribute lists the six parameter id enums whose
 * values can be snapshotted.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Snapshotting;

namespace PRIRORA.SB_32_24.Driver.Snapshotting
{
    [Export(typeof(SnapshottableTypesProvider))]
    [SnapshottableTypes(
        typeof(DeviceParameterId),
        typeof(AnalogueInputParameterId),
        typeof(AnalogueOutputParameterId),
        typeof(DigitalInputParameterId),
        typeof(DigitalOutputParameterId),
        typeof(ChannelSwitchInputParameterId))]
    internal sealed class SB_32_24SnapshottableTypesProvider : SnapshottableTypesProvider
    {}
}
