/*
 * Declares GpiOutputParameterId as the one snapshottable type. The empty class is exported as a
 * SnapshottableTypesProvider, and its attribute carries the list.
 */
namespace PRIRORA.ZenleLin.Driver
{
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice.Snapshotting;

    [Export(typeof(SnapshottableTypesProvider))]
    [SnapshottableTypes(new[] { typeof(GpiOutputParameterId) })]
    internal sealed class ZenleLinSnapshottableTypesProvider : SnapshottableTypesProvider
    {
    }
}
