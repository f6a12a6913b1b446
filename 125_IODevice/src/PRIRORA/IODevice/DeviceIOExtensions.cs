using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Maps a collection name, slot and position to DeviceIO. The name and index lookups return
    /// null or an empty sequence rather than throwing when nothing matches.
    /// </summary>
    public static class DeviceIOExtensions
    {
        /// <summary>
        /// Gets the device io collection.
        /// </summary>
        /// <param name="deviceIOHost">The device IO host.</param>
        /// <param name="collectionName">Name of the collection.</param>
        /// <returns>DeviceIOCollection.</returns>
        public static DeviceIOCollection GetDeviceIOCollection(this IHasDeviceIO deviceIOHost, string collectionName)
        {
            // Uses ordinal, case-sensitive string.Equals against the sub host name, and the first
            // match wins. collectionName must not be null.
            return deviceIOHost.DeviceIOCollections.FirstOrDefault(collection => collectionName.Equals(collection.Name));
        }

        /// <summary>
        /// Gets the device IO of the named collection's slot.
        /// </summary>
        /// <param name="deviceIOHost">The device IO host.</param>
        /// <param name="collectionName">Name of the collection.</param>
        /// <param name="ioSlotId">The IO slot id.</param>
        /// <returns>IEnumerable&lt;DeviceIO&gt;.</returns>
        internal static IEnumerable<DeviceIO> GetSlotIO(this IHasDeviceIO deviceIOHost, string collectionName, DeviceIOCollection.IoSlotId ioSlotId)
        {
            // An unknown collection yields an empty sequence, never null.
            var collection = deviceIOHost.GetDeviceIOCollection(collectionName);
            if (collection != null)
                return collection.GetSlotIOArray(ioSlotId) ?? Enumerable.Empty<DeviceIO>();

            return Enumerable.Empty<DeviceIO>();
        }

        /// <summary>
        /// Gets the device io.
        /// </summary>
        /// <param name="deviceIOCollection">The device io collection.</param>
        /// <param name="ioStyle">The io style.</param>
        /// <returns>IEnumerable&lt;DeviceIO&gt;.</returns>
        public static IEnumerable<DeviceIO> GetDeviceIO(this DeviceIOCollection deviceIOCollection, IoStyle ioStyle)
        {
            // Only Input and Output are mapped; any other style throws ArgumentException.
            switch (ioStyle)
            {
                case IoStyle.Input:
                    return deviceIOCollection.Inputs;
                case IoStyle.Output:
                    return deviceIOCollection.Outputs;
                default:
                    throw new ArgumentException(nameof(ioStyle));
            }
        }

        /// <summary>
        /// Gets the device io of the given slot as an array.
        /// </summary>
        /// <param name="collection">The device IO collection.</param>
        /// <param name="ioSlotId">The IO slot id.</param>
        /// <returns>DeviceIO[].</returns>
        /// <exception cref="ArgumentOutOfRangeException">ioSlotId</exception>
        internal static DeviceIO[] GetSlotIOArray(this DeviceIOCollection collection, DeviceIOCollection.IoSlotId ioSlotId)
        {
            switch (ioSlotId)
            {
                case DeviceIOCollection.IoSlotId.Input:
                    // ToArray returns a new array, so callers cannot alter the collection's own
                    // arrays.
                    return collection.Inputs.ToArray();
                case DeviceIOCollection.IoSlotId.Output:
                    return collection.Outputs.ToArray();
                default:
                    throw new ArgumentOutOfRangeException(nameof(ioSlotId));
            }
        }

        /// <summary>
        /// Gets a single device IO of the named collection's slot.
        /// </summary>
        /// <param name="deviceIOHost">The device IO host.</param>
        /// <param name="collectionName">Name of the collection.</param>
        /// <param name="ioSlotId">The IO slot id.</param>
        /// <param name="oneBasedIndex">The one based index.</param>
        /// <returns>DeviceIO.</returns>
        internal static DeviceIO GetSlotIO(this IHasDeviceIO deviceIOHost, string collectionName, DeviceIOCollection.IoSlotId ioSlotId, int oneBasedIndex)
        {
            var collection = deviceIOHost.GetDeviceIOCollection(collectionName);
            if (collection == null)
                return null;

            var deviceIO = collection.GetSlotIOArray(ioSlotId);
            if (deviceIO == null)
                return null;

            // Unlike GetInput and GetOutput, this index is one-based: 1 maps to element 0, and 0
            // or a negative value gives null.
            var index = oneBasedIndex - 1;
            if (index < 0 || deviceIO.Length <= index)
                return null;

            return deviceIO[index];
        }

        /// <summary>
        /// Selects all io.
        /// </summary>
        /// <param name="deviceIOHost">The device io host.</param>
        /// <returns>IEnumerable&lt;DeviceIO&gt;.</returns>
        public static IEnumerable<DeviceIO> SelectAllIO(this IHasDeviceIO deviceIOHost)
        {
            // For each collection in order, yields all of its inputs and then all of its outputs.
            return deviceIOHost.DeviceIOCollections.SelectMany(collection => Enumerables.Flatten(new[] { collection.Inputs, collection.Outputs }));
        }

        /// <summary>
        /// Extracts the net parameters.
        /// </summary>
        /// <param name="io">The net parameters.</param>
        /// <returns>ReadOnlyDistinctCollection&lt;Parameter&gt;.</returns>
        public static ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter> ExtractNetParameters(this DeviceIO io)
        {
            // Parameters without a NetParameter are dropped, and duplicates are removed by the
            // distinct collection.
            return new ReadOnlyDistinctCollection<PRIRORA.SolraLor.Parameters.Parameter>(io.DeviceParameters.Select(deviceParameter => deviceParameter.NetParameter).WhereNotNull().ToArray());
        }
    }
}
