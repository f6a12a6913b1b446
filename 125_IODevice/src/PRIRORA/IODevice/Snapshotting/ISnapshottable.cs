using System.Collections.Generic;
using PRIRORA.IODevice.Control;


namespace PRIRORA.IODevice.Snapshotting
{
    /// <summary>The ISnapshottable interface needs to be implemented by all (mobile only) iDevices<br /></summary>
    public interface ISnapshottable
    {
        /// <summary>Get the driver's index within the collection.</summary>
        ushort Number { get; }

        /// <summary>Takes a Snapshot at the moment of request and returns that snapshot back as a Dictionary.</summary>
        /// <returns>Dictionary: Key is the profilable (parameter), Value is the value`s name in the given enum.</returns>
        /// <remarks>If the property Number of the instance, which is calling this method is not corresponding to the Number of the
        /// delivered Snapshot, it have to assume, that the Snapshot is identical with all known Snapshots and is going to be
        /// deleted immediately after the execution of the method.</remarks>
        /// <remarks>All the values are exterted from a specific <see cref="EnumeratedParametersCollection{TEnum}.GetDeviceParameters">parameter collection</see>.  Those
        /// parameters to snapshot are marked up with <see cref="SnapshottedAttribute"/>.</remarks>
        Dictionary<object, object> TakeSnapshot();

        /// <summary>This method is used to feed the instance of this device driver with new snapshots<br /></summary>
        /// <remarks>Get the new snapshot (it doesnt matter if the values are valid or not); if the device has the same number as the
        /// snapshot, that snapshot will be taken as the actual one and saved immediately. </remarks>
        /// <remarks>If there is already a Number in use, the recently received Snapshot will be accepted and the old one is going to be
        /// deleted immediately</remarks>
        /// <param name="snapshot">Recently restored snapshot</param>
        bool ApplySnapshot( Snapshot snapshot );
    }

    /// <summary>The ISnapshottable interface needs to be implemented by all (mobile only) iDevices<br /></summary>
    public interface ISnapshottable<TEnum> : ISnapshottable where TEnum : struct
    {
        /// <summary>Collection of parameters that this device snapshots.</summary>
        EnumeratedParametersCollection<TEnum> SnapshotParameters { get; }
    }
}
