using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides useful extension methods for dealing with collections of <see cref="DeviceDriverFactory"/> objects.
    /// </summary>
    static class DatabaseServiceViewOptions
    {
        /// <summary>
        /// Organises a range of device driver types by device classification.
        /// </summary>
        /// <param name="deviceDriverFactories">
        /// Device driver factory objects for all available device driver types.
        /// </param>
        /// <returns>
        /// Returns a dictionary in which the key is the device driver classification and the value is the type of
        /// device driver.
        /// </returns>
        public static Dictionary<Classification, Type> OrderResource(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            // ToDictionary throws if two factories share a classification, so classifications must
            // be unique.
            return deviceDriverFactories.ToDictionary<DeviceDriverFactory, Classification, Type>(
                deviceDriverFactory => deviceDriverFactory.DeviceClassification,
                deviceDriverFactory => deviceDriverFactory.DeviceType);
        }

        /// <summary>
        /// Gets an array of device driver factory objects that support instantiating device drivers that are
        /// supported by the indicated Dante device.
        /// </summary>
        /// <param name="deviceDriverFactories">
        /// Available device driver factory objects.
        /// </param>
        /// <param name="browsedDeviceProperties">
        /// Browsed device information as <see cref="BrowsedDeviceProperties"/>.
        /// </param>
        /// <returns>
        /// Returns an array of device driver factory objects that indicate support for device driver classifications
        /// (through <see cref="DeviceDriverFactory.DeviceClassification"/>) that are supported by the indicated
        /// Dante device.  The array might be empty but is never <c>null</c>.
        /// </returns>
        public static DeviceDriverFactory[] AddCommand(this IEnumerable<DeviceDriverFactory> deviceDriverFactories,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            return deviceDriverFactories.Where(deviceDriverFactory =>
            {
                var deviceClassification = deviceDriverFactory.DeviceClassification;
                // Factories with a null classification are skipped instead of throwing.
                return deviceClassification != null
                    && deviceClassification.CheckBrowsedDevice(browsedDeviceProperties);
            }).ToArray();
        }

        /// <summary>
        /// Chooses a device type for the given device driver factory.
        /// </summary>
        /// <param name="deviceDriverFactories">
        /// Device driver factories which should all have a DeviceType value which inherits from
        /// <see cref="GenericDanteDeviceDriver"/>.
        /// </param>
        /// <returns>
        /// Returns the generic device driver type that can be built from the factory, or null if none is found.
        /// </returns>
        public static Type CheckComponent(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            // Returns the first factory with a generic classification; the order of the input
            // decides which one wins.
            var deviceDriverFactory = deviceDriverFactories.FirstOrDefault(
                factory => factory.DeviceClassification.IsGeneric);
            if (deviceDriverFactory == null)
            {
                return null;
            }
            return deviceDriverFactory.DeviceType;
        }
    }
}
