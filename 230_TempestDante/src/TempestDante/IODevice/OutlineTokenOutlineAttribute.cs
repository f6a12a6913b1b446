/*
 * Extension helpers over sequences of DeviceDriverFactory. One maps classifications to driver
 * types, one filters the factories whose Dante classification accepts a browsed device, and one
 * picks the driver type of the first generic factory. Each asserts that its sequence is non-null
 * and reads it in a single pass.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolteRen.Browsing;
    using PRIRORA.SolraLor.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using Construction;
    using PRIRORA.UtilsLib;

    internal static class OutlineTokenOutlineAttribute
    {
        public static Dictionary<Classification, Type> SearchActivity(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            // ToDictionary throws ArgumentException when two factories share an equal
            // classification, so each classification must come from one factory only.
            return deviceDriverFactories.ToDictionary(
                factory => factory.DeviceClassification,
                factory => factory.DeviceType);
        }

        public static DeviceDriverFactory[] ReplacePage(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // The result is materialized into an array, so the browsed-device check runs once per
            // factory at call time.
            return deviceDriverFactories.Where(
                factory =>
                {
                    // "as" yields null for a non-Dante classification, which the null check below
                    // filters out.
                    var danteClassification = factory.DeviceClassification as DanteDeviceClassification;

                    return danteClassification != null
                           && danteClassification.CheckBrowsedDevice(browsedDeviceProperties);
                }).ToArray();
        }

        public static Type ShowNetwork(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            // Order matters: with several generic factories, the first one enumerated wins; null
            // is returned when none is generic.
            var factory = deviceDriverFactories.FirstOrDefault(f => f.DeviceClassification.IsGeneric);
            if (factory == null)
            {
                return null;
            }

            return factory.DeviceType;
        }
    }
}
