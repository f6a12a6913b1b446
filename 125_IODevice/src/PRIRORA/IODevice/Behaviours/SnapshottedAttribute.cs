using System;


namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies that a device parameter needs to be captured and restored during a snapshotting event.
    /// </summary>
    /// <remarks>
    /// Snapshotting requires a driver to extend from the <see cref="ISnapshottable"/> interfaces;
    /// parameters that need to be stored must be enumerated and put into the SnapshotParameters property.
    /// </remarks>
    [AttributeUsage( AttributeTargets.All, AllowMultiple = false )]
    public class SnapshottedAttribute : Attribute
    {

    }
}
