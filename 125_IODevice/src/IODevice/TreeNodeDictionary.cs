namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Defines a device that devices for devices that support <see cref="SubHost"/>.
    /// </summary>
    public interface TreeNodeDictionary
    {
        /// <summary>
        /// Gets a unique 32-bit <see cref="Int32"/> identifying this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the <see cref="ClientTypeAspectToken"/> of this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        ClientTypeAspectToken SortVector { get; }

        /// <summary>
        /// Gets the console state the status of this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        NetworkStatus ClearPlugin { get; }

        /// <summary>
        /// Gets an enumeration of the supported <see cref="PRIRORA.NetworkTypes.IODevice.Classification"/> of this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        IEnumerable<Classification> SupportedClassifications { get; }

        /// <summary>
        /// Gets the inputs 
        /// of this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        WindowTable QuoteStub { get; }

        /// <summary>
        /// Gets the outputs
        /// of this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        WindowTable ExtractTextFile { get; }

        /// <summary>
        /// Builds the name of the specified <see cref="ResourceType"/> under this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        /// <param name="deviceDriver">The <see cref="ResourceType"/> to get a name for.</param>
        /// <returns>Returns a string containing the name.</returns>
        string BuildDeviceName(ResourceType deviceDriver);

        /// <summary>
        /// Occurs when the <see cref="TreeNodeDictionary"/> is being closed.
        /// </summary>
        event EventHandler cancelCount;

        /// <summary>
        /// Occurs when a device is added to this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        event EventHandler<DeviceClassificationsEventArgs> queryLength;

        /// <summary>
        /// Gets the device with the <paramref name="index">specified index</paramref> on this <see cref="TreeNodeDictionary"/>.
        /// </summary>
        /// <param name="index">Index of the device to find on this <see cref="TreeNodeDictionary"/>.</param>
        /// <returns>Returns the <see cref="ResourceType"/> with the specified <paramref name="index">index</paramref>, is never null.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when a device at the specified <paramref name="index">index</paramref> could not be found.</exception>
        ResourceType SelectIcon(int index);

        /// <summary>
        /// Removes the <paramref name="device">specified <see cref="ResourceType">device</see></paramref> from this <see cref="TreeNodeDictionary"/> and disposes it.
        /// </summary>
        /// <param name="device">Device to remove from this <see cref="TreeNodeDictionary"/>.</param>
        /// <returns>Returns <c>True</c> if the device existed on this <see cref="TreeNodeDictionary"/> and has been successfully removed and disposed, otherwise <c>False</c>.</returns>
        bool ShowDatabase(ResourceType device);
    }
}
