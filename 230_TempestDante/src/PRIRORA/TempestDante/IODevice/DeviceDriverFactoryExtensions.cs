using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Static helper class for IODeviceDriver factories.
    /// </summary>
    internal static class DeviceDriverFactoryExtensions
    {
        /// <summary>
        /// Creates a map of device descriptors to device driver types.
        /// </summary>
        /// <param name="factories">The device driver factories that are to be used to create the map.</param>
        /// <returns>A map of device descriptors to device driver types.</returns>
        public static Dictionary<Classification, Type> ToDeviceTypeMap(this IEnumerable<DeviceDriverFactory> factories)
        {
            // ToDictionary throws if two factories share the same classification, so each
            // classification may map to only one driver type.
            return factories.ToDictionary(factory => factory.DeviceClassification, factory => factory.DeviceType);
        }

        /// <summary>
        /// Extract matching device driver factories from a provided collection.
        /// </summary>
        /// <param name="factories">Device driver factories in which to search for matches.</param>
        /// <param name="deviceProperties">Device driver info to use to evaluate device driver factories.</param>
        /// <returns>An array of zero or more IODeviceDriver factories that are an acceptable match for the provided device description.</returns>
        public static DeviceDriverFactory[] GetMatchingFactories(this IEnumerable<DeviceDriverFactory> factories, BrowsedDeviceProperties deviceProperties)
        {
            return
                factories.Where
                (
                    factory =>
                    {
                        var classification = factory.DeviceClassification;
                        // Factories with no classification are skipped rather than treated as
                        // matches.
                        return classification != null && classification.CheckBrowsedDevice(deviceProperties);
                    }
                ).ToArray();
        }

        /// <summary>
        /// Get the device driver type property from the first factory in the provided enumerable that has a generic device classification, or null.
        /// </summary>
        /// <param name="factories">Zero or more factory objects, from the first of which to extract the device driver type if it has a generic device classification (otherwise null is returned).</param>
        /// <returns>The device driver type from the first factory that has a generic device classification, or null.</returns>
        public static Type GetGenericDeviceType(this IEnumerable<DeviceDriverFactory> factories)
        {
            // Unlike GetMatchingFactories, this does not guard against a null classification.
            var factory = factories.FirstOrDefault(candidate => candidate.DeviceClassification.IsGeneric);

            // An empty sequence or one with no generic classification yields null.
            return factory == null ? null : factory.DeviceType;
        }
    }
}
