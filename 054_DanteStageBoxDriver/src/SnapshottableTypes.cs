using System.ComponentModel.Composition;

using PRIRORA.IODevice.Snapshotting;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Defining both a SnapshottableTypesAttribute and a subtype of SnapshottableTypesProvider.
    /// The parameter ID types listed in the attribute will be used when snapshotting.
    /// The subtype is exported as a SnapshottableTypesProvider part.
    /// </summary>
    [SnapshottableTypes(typeof(DeviceParameterId),
        typeof(AnalogueInputParameterId),
        typeof(AnalogueOutputParameterId),
        typeof(GpiOutputParameterId))]
    [Export(typeof(SnapshottableTypesProvider))]
    internal sealed class SnapshottableTypes : SnapshottableTypesProvider
    {
    }
}
