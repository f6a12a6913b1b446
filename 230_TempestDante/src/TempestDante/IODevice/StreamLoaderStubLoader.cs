/*
 * LINQ extension helpers over DeviceDriverFactory sequences. They map each classification to its
 * device type, keep the factories whose classification accepts a browsed device, and pick the type
 * of the first generic factory.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice {
    internal static class StreamLoaderStubLoader {
        

        /// <summary>
        /// ToDictionary throws ArgumentException if two factories share a classification, and
        /// ArgumentNullException if a classification is null.
        /// </summary>
        public static Dictionary<Classification, Type> JoinAspect(this IEnumerable<DeviceDriverFactory> factories) {
            return factories.ToDictionary(GetClassification, GetDeviceType);
        }

        /// <summary>
        /// Factories without a classification are skipped. The array is empty when none accept the
        /// browsed properties.
        /// </summary>
        public static DeviceDriverFactory[] UnregisterEditor(this IEnumerable<DeviceDriverFactory> factories, BrowsedDeviceProperties browsedProperties) {
            return factories.Where((factory) => {
                var classification = factory.DeviceClassification;
                return classification != null && classification.CheckBrowsedDevice(browsedProperties);
            }).ToArray();
        }

        /// <summary>
        /// The first generic factory in enumeration order wins, and null is returned when no
        /// factory is generic.
        /// </summary>
        public static Type InsertPane(this IEnumerable<DeviceDriverFactory> factories) {
            var factory = factories.FirstOrDefault(IsGenericFactory);
            if (factory == null) {
                return null;
            }

            return factory.DeviceType;
        }

        private static Classification GetClassification(DeviceDriverFactory factory) {
            return factory.DeviceClassification;
        }

        private static Type GetDeviceType(DeviceDriverFactory factory) {
            return factory.DeviceType;
        }

        private static bool IsGenericFactory(DeviceDriverFactory factory) {
            return factory.DeviceClassification.IsGeneric;
        }
    }
}
