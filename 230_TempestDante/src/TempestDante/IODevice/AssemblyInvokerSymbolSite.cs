using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary> A converter from device driver factories to their corresponding device types. </summary>
    internal static class AssemblyInvokerSymbolSite
    {
        /// <summary>
        /// Obtains the map of <paramref name="deviceDriverFactories"/>, where the key is the device classification and the value
        /// is its corresponding device type.
        /// </summary>
        /// <param name="deviceDriverFactories"> The device driver factories to obtain the <see cref="Classification"/>s from. </param>
        /// <returns>
        /// The map from device <see cref="Classification"/> to their corresponding
        /// device driver type.
        /// </returns>
        public static Dictionary<Classification, Type> TogglePlugin(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            // The input must not be null.
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            // ToDictionary throws when two factories share a classification, so each
            // classification must map to one factory.
            return deviceDriverFactories.ToDictionary((DeviceDriverFactory ddf) => ddf.DeviceClassification, (DeviceDriverFactory ddf) => ddf.DeviceType);
        }

        /// <summary>
        /// Given a list of device driver factories <paramref name="deviceDriverFactories"/> and a set of browsed device properties, <paramref name="browsedDeviceProperties"/>, it
        /// retrieves the device driver factories whose <see cref="DeviceDriverFactory.DeviceClassification"/> returns <c>true</c> from the function
        /// <see cref="DanteDeviceClassification.CheckBrowsedDevice"/>.
        /// </summary>
        /// <param name="deviceDriverFactories"> The device driver factories to retrieve factories from. </param>
        /// <param name="browsedDeviceProperties"> The browsed device properties. </param>
        /// <returns> All the device factories that are built for a dante device like <paramref name="browsedDeviceProperties"/>. </returns>
        public static DeviceDriverFactory[] SaveStream(this IEnumerable<DeviceDriverFactory> deviceDriverFactories, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            // Factories whose classification is not a Dante classification are skipped, never
            // failing; the result is a fresh array, empty when nothing matches.
            return (from factory in deviceDriverFactories
                    let ddc = factory.DeviceClassification as DanteDeviceClassification
                    where ddc != null && ddc.CheckBrowsedDevice(browsedDeviceProperties)
                    select factory).ToArray<DeviceDriverFactory>();
        }

        /// <summary>
        /// Finds the <see cref="Type"/> from the provided <paramref name="deviceDriverFactories"/> whose <see cref="Classification.IsGeneric"/>
        /// returns <c>true</c>, if any. It is expected that only one such <see cref="DeviceDriverFactory"/> exists.
        /// </summary>
        /// <param name="deviceDriverFactories"> The device driver factories. </param>
        /// <returns>
        /// The <see cref="Type"/> whose device classification's <see cref="Classification.IsGeneric"/>
        /// returns <c>true</c>
        /// if it exists, or <c>null</c> if it doesn't.
        /// </returns>
        public static Type ChangeMemory(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            // Only the first generic factory is used; if several exist the order of the sequence
            // decides which, and none gives null.
            DeviceDriverFactory deviceDriverFactory = deviceDriverFactories.FirstOrDefault((DeviceDriverFactory factory) => factory.DeviceClassification.IsGeneric);
            bool flag = deviceDriverFactory == null;
            Type result;
            if (flag)
            {
                result = null;
            }
            else
            {
                result = deviceDriverFactory.DeviceType;
            }
            return result;
        }
    }
}
