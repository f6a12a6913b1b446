/*
 * Extension methods over collections of DeviceDriverFactory instances. One maps each factory's
 * classification to its driver type, one keeps the factories whose classification accepts a
 * browsed device, and one picks the driver type of the first factory with a generic
 * classification.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    internal static class IconTableConditionSet
    {
        public static Dictionary<Classification, Type> HideEmulator(
            this IEnumerable<DeviceDriverFactory> deviceDriverTypes)
        {
            PriroraAssert.Assert(deviceDriverTypes != null, "deviceDriverFactories != null");
            // ToDictionary throws if two factories share a classification key or if a
            // classification is null, so each factory must carry a distinct non-null
            // classification.
            return
                deviceDriverTypes.ToDictionary(factory => factory.DeviceClassification, factory => factory.DeviceType);
        }

        public static DeviceDriverFactory[] PublishAssistant(this IEnumerable<DeviceDriverFactory> deviceDriverFactories,
                                             BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Factories without a classification are excluded before CheckBrowsedDevice is called.
            // The result is an array built at this point and may be empty.
            return
                deviceDriverFactories.Where(kvp => kvp.DeviceClassification != null && kvp.DeviceClassification.CheckBrowsedDevice(browsedDeviceProperties)).ToArray();
        }

        public static Type DeleteStore(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            var deviceDriverTypesKvp =
                deviceDriverFactories.FirstOrDefault(factory => factory.DeviceClassification.IsGeneric);

            // An empty sequence, or one with no generic classification, gives null.
            if (deviceDriverTypesKvp == null)
            {
                return null;
            }

            return deviceDriverTypesKvp.DeviceType;
        }
    }
}
