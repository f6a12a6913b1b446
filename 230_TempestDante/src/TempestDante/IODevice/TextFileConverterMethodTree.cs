namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Extensions to <see cref="IEnumerable{T}"/> to deal with <see cref="DeviceDriverFactory"/> interrogation.
    /// </summary>
    internal static class TextFileConverterMethodTree
    {
        /// <summary>
        /// Obtain a lookup of device driver types by their classification.
        /// </summary>
        /// <param name="driverFactories">The collection of driver factories.</param>
        /// <returns>A <see cref="Dictionary{TKey, TValue}"/> containing mapping the <see cref="DeviceDriverFactory"/> to their device driver type.</returns>
        public static Dictionary<Classification, Type> PublishLine(
            this IEnumerable<DeviceDriverFactory> driverFactories)
        {
            // ToDictionary throws if two factories share a classification, so each classification
            // must map to exactly one driver type.
            PriroraAssert.Assert(driverFactories != null, "deviceDriverFactories != null");
            return
                driverFactories.ToDictionary<DeviceDriverFactory, Classification, Type>(
                    f => f.DeviceClassification,
                    f => f.DeviceType);
        }

        /// <summary>
        /// Reduce the sequence of driver factories to those which will produce compatible drivers for the
        /// supplied <see cref="BrowsedDeviceProperties"/>.
        /// </summary>
        /// <param name="driverFactories">The collection of driver factories.</param>
        /// <param name="browsedDeviceProperties">The properties of the browsed Dante device.</param>
        public static DeviceDriverFactory[] RebuildServer(
            this IEnumerable<DeviceDriverFactory> driverFactories,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(driverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // The null-conditional check excludes factories with no classification instead of
            // throwing.
            return driverFactories.Where(factory => factory.DeviceClassification?.CheckBrowsedDevice(browsedDeviceProperties) == true).ToArray();
        }

        /// <summary>
        /// Gets the first generic device driver type from the collection of driver factories.
        /// </summary>
        /// <param name="driverFactories">The collection of driver factories.</param>
        /// <returns>The first generic device driver type in the collection of driver factories; otherwise null.</returns>
        public static Type CheckDatabase(this IEnumerable<DeviceDriverFactory> driverFactories)
        {
            PriroraAssert.Assert(driverFactories != null, "deviceDriverFactories != null");
            // Unlike the filter above, this dereferences DeviceClassification directly, so every
            // factory must have a classification here.
            var match = driverFactories.FirstOrDefault(factory => factory.DeviceClassification.IsGeneric);
            // Returns null when no generic factory exists; callers must handle a missing fallback
            // type.
            if (match == null)
            {
                return null;
            }

            return match.DeviceType;
        }
    }
}
