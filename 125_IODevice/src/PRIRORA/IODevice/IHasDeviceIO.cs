namespace PRIRORA.IODevice;

using System.Collections.Generic;

/// <summary>
/// A device which contains internal IO along with a guide.
/// </summary>
internal interface IHasDeviceIO {
    /// <summary>Available device IO either from XML or dynamically built.</summary>
    IEnumerable<DeviceIOCollection> DeviceIOCollections { get; }
}
