using PRIRORA.IODevice.Construction;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Useful extension methods for IEnumerable&lt;DeviceDriverFactory&gt;.
    /// </summary>
    internal static class FileFactoryDatabaseEditor
    {
        /// <summary>
        /// Creates a mapping from classifications to driver types for provided device driver factories.
        /// </summary>
        /// <param name="deviceDriverFactories">Device driver factories to use for the mapping.</param>
        /// <returns>
        /// A map of device driver types for provided device classifications.
        /// </returns>
        public static Dictionary<Classification, Type> RegisterTreeNode(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            // ToDictionary throws if two factories share a classification, so each classification
            // must map to exactly one factory.
            return deviceDriverFactories.ToDictionary<DeviceDriverFactory, Classification, Type>(factory => factory.DeviceClassification, factory => factory.DeviceType);
        }

        /// <summary>
        /// Extracts available device drivers denoted by possibility to support provided device properties.
        /// </summary>
        /// <param name="deviceDriverFactories">Device driver factories to use for the mapping.</param>
        /// <param name="browsedDeviceProperties">The structure containing device properties to check candidate drivers against.</param>
        /// <returns>
        /// <see cref="DeviceDriverFactory"/> array representing device driver factory for available device drivers.
        /// </returns>
        public static DeviceDriverFactory[] ExtractControl(this IEnumerable<DeviceDriverFactory> deviceDriverFactories, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Factories without a classification are never candidates; the array is empty when
            // none match.
            DeviceDriverFactory[] availableDrivers = deviceDriverFactories.Where(deviceDriverFactory =>
            {
                var classification = deviceDriverFactory.DeviceClassification;
                return classification != null && classification.CheckBrowsedDevice(browsedDeviceProperties);
            }).ToArray();
            return availableDrivers;
        }

        /// <summary>
        /// Returns the driver type of the first factory with a generic device classification.
        /// </summary>
        /// <param name="deviceDriverFactories">Device driver factories to use for the mapping.</param>
        /// <returns>
        /// The generic device driver type, or null if there is none.
        /// </returns>
        public static Type EnableQueue(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            // Order matters: the first generic factory in enumeration order wins. A factory with a
            // null classification throws here, unlike in ExtractControl.
            DeviceDriverFactory genericFactory = deviceDriverFactories.FirstOrDefault(factory => factory.DeviceClassification.IsGeneric);
            return genericFactory == null ? null : genericFactory.DeviceType;
        }
    }
}
