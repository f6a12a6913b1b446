/*
 * Exported through MEF as a SnapshottableTypesProvider. Its attribute names the four parameter-id
 * types used by snapshotting.
 */
using PRIRORA.IODevice.Snapshotting;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(SnapshottableTypesProvider))]
    [SnapshottableTypes(typeof(DeviceParameterId), typeof(AnalogueInputParameterId), typeof(AnalogueOutputParameterId), typeof(GpiOutputParameterId))]
    internal sealed class DriverSnapshottableTypesProvider : SnapshottableTypesProvider
    {
    }
}
