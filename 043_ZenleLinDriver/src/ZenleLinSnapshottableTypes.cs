using System.ComponentModel.Composition;

using PRIRORA.IODevice.Snapshotting;
using PRIRORA.ZenleLin;

namespace ZenleLin.Driver
{
    /// <summary>
    ///     Supplies snapshottable types for ZenleLin.
    /// </summary>
    [SnapshottableTypes(typeof (GpiOutputParameterId))]
    [Export(typeof (SnapshottableTypesProvider))]
    internal sealed class ZenleLinSnapshottableTypes : SnapshottableTypesProvider
    {
    }
}
