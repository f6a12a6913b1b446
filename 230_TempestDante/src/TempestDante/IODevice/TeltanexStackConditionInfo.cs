using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Offers LINQ extension methods to construct an <see cref="IDictionary{TKey,TValue}" /> mapping
    ///     <see cref="DeviceDriverFactory.DeviceClassification" /> to
    ///     <see cref="DeviceDriverFactory.DeviceType" />.
    /// </summary>
    internal static class TeltanexStackConditionInfo
    {
        /// <summary>
        ///     Generates an <see cref="IDictionary{TKey,TValue}" /> mapping
        ///     <see cref="DeviceDriverFactory.DeviceClassification" /> to <see cref="DeviceDriverFactory.DeviceType" /> for the
        ///     specified descriptions.
        /// </summary>
        /// <param name="factories">The source descriptions.</param>
        /// <returns>
        ///     A dictionary mapping <see cref="DeviceDriverFactory.DeviceClassification" /> to
        ///     <see cref="DeviceDriverFactory.DeviceType" /> for the interpreted descriptions.
        /// </returns>
        public static Dictionary<Classification, Type> ProcessPlugin (this IEnumerable<DeviceDriverFactory> factories)
        {
            // Throws if two factories share a classification, since dictionary keys must be
            // unique.
            return factories.ToDictionary (i => i.DeviceClassification, i => i.DeviceType);
        }

        /// <summary>
        ///     Returns the device driver factories whose classification matches the browsed device.
        /// </summary>
        public static DeviceDriverFactory[] DisconnectNetwork (this IEnumerable<DeviceDriverFactory> factories,
                                                               BrowsedDeviceProperties browsedDevice)
        {
            // Factories with no classification are skipped rather than causing a null call.
            return
                factories.Where (i => i.DeviceClassification != null && i.DeviceClassification.CheckBrowsedDevice (browsedDevice)).ToArray();
        }

        /// <summary>
        ///     Returns the first device driver type in the provided sequence that is a generic driver.
        /// </summary>
        public static Type ReplaceControl (this IEnumerable<DeviceDriverFactory> factories)
        {
            // Unlike the filter above, a null classification here throws. An empty sequence or no
            // generic entry gives null.
            DeviceDriverFactory driverTypeInfo = factories.FirstOrDefault (i => i.DeviceClassification.IsGeneric);
            return driverTypeInfo == null ? null : driverTypeInfo.DeviceType;
        }
    }
}
