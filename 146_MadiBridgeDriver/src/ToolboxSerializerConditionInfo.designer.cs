namespace MadiBridge.Driver
{
    using System.ComponentModel.Composition;

    using PRIRORA.IODevice.Snapshotting;
    using PRIRORA.MadiBridge;

    /// <summary>
    /// Use this class to enumerate your annotated, persistent classes.
    /// </summary>
    [Export(typeof(SnapshottableTypesProvider))]
    [SnapshottableTypes(
    typeof(DeviceParameterId),
    typeof(GpiOutputParameterId)
    )]
    internal sealed class ToolboxSerializerConditionInfo : SnapshottableTypesProvider
    {
    }
}
