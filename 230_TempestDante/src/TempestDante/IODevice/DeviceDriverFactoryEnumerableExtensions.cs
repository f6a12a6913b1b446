/*
 * Extension methods over sequences of DeviceDriverFactory. They map each classification to its
 * device type, filter factories by whether their Dante classification accepts a browsed device,
 * and find the first generic device type. The filter uses the private SupportsBrowsedDevice check.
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

    internal static class DeviceDriverFactoryEnumerableExtensions
    {
        /// <summary>
        /// ToDictionary throws ArgumentException when two factories have equal classifications, and
        /// in that case the caller gets no partial map.
        /// </summary>
        public static Dictionary<Classification, Type> ToDeviceTypesByClassification(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            return
                deviceDriverFactories.ToDictionary<DeviceDriverFactory, Classification, Type>(
                    factory => factory.DeviceClassification,
                    factory => factory.DeviceType);
        }

        /// <summary>
        /// ToArray materializes the result, so CheckBrowsedDevice runs once per factory at call
        /// time. An empty array means no factory matched.
        /// </summary>
        public static DeviceDriverFactory[] WhereSupportsBrowsedDevice(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            return
                deviceDriverFactories.Where(factory => SupportsBrowsedDevice(factory, browsedDeviceProperties))
                    .ToArray();
        }

        /// <summary>
        /// Returns the device type of the first factory, in sequence order, whose classification is
        /// generic, or null when there is no such factory.
        /// </summary>
        public static Type GetGenericDeviceType(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            DeviceDriverFactory ddf =
                deviceDriverFactories.FirstOrDefault(factory => factory.DeviceClassification.IsGeneric);
            return ddf == null ? null : ddf.DeviceType;
        }

        private static bool SupportsBrowsedDevice(DeviceDriverFactory factory,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            // A factory whose classification is not a DanteDeviceClassification never supports a
            // browsed device, because the as-cast yields null and the check short-circuits.
            DanteDeviceClassification classification =
                factory.DeviceClassification as
                DanteDeviceClassification;
            return classification != null && classification.CheckBrowsedDevice(browsedDeviceProperties);
        }
    }
}
