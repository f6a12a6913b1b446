/*
 * Registers GpiOutputParameterId as a snapshottable type through the attribute; the class body
 * stays empty.
 */
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Snapshotting;

namespace ZenleLin.Driver
{
    [Export(typeof(SnapshottableTypesProvider))]
    [SnapshottableTypes(typeof(GpiOutputParameterId))]
    sealed class SnapshottableTypes : SnapshottableTypesProvider
    {
    }
}
