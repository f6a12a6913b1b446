using System.ComponentModel.Composition;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.MadiBridge;

namespace PRIRORA.MadiBridge.Driver
{
    /// <summary>
    /// Provides a method that returns a sequence containing the exported types.
    /// </summary>
    /// <seealso cref="SnapshottableTypesProvider" />
    [Export(typeof (SnapshottableTypesProvider))]
    [SnapshottableTypes(typeof (DeviceParameterId), typeof(GpiOutputParameterId))]
    internal sealed class MadiBridgeSnapshottableTypesProvider : SnapshottableTypesProvider
    {
    }
}
