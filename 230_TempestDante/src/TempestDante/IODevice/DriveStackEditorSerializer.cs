#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using Type = System.Type;

#endregion

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Provides extensions to IEnumerable{DeviceDriverFactory}.
    /// </summary>
    internal static class DriveStackEditorSerializer
    {
        /// <summary>
        ///     Builds a dictionary of Classification values and the corresponding Type of the
        ///     device factory's device driver.
        /// </summary>
        /// <param name="parentUri">Device driver factories.</param>
        /// <returns>
        ///     Classification-type dictionary.
        /// </returns>
        public static Dictionary<Classification, Type> ChangeProcess(this IEnumerable<DeviceDriverFactory> parentUri)
        {
            PriroraAssert.Assert(parentUri != null, "deviceDriverFactories != null");

            // ToDictionary throws ArgumentException if two factories share a classification, so
            // each classification must appear at most once. The dictionary holds each factory's
            // DeviceType keyed by its classification.
            return
                parentUri.ToDictionary<DeviceDriverFactory, Classification, Type>(p => p.DeviceClassification,
                                                                                  p => p.DeviceType);
        }

        /// <summary>
        ///     Returns only those DeviceDriverFactory instances that are compatible with
        ///     <paramref name="cancelAvailable" />.
        /// </summary>
        /// <param name="parentUri">Device driver factories.</param>
        /// <param name="cancelAvailable">BrowsedDeviceProperties with which to test.</param>
        /// <returns>
        ///     Compatible factories.
        /// </returns>
        public static DeviceDriverFactory[] ReplaceBuilder(this IEnumerable<DeviceDriverFactory> parentUri,
                                                           BrowsedDeviceProperties cancelAvailable)
        {
            PriroraAssert.Assert(parentUri != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(cancelAvailable != null, "browsedDeviceProperties != null");

            // The result keeps the input order. A factory whose classification is not a
            // DanteDeviceClassification is never included, whatever the browsed properties hold.
            // An empty input gives an empty array.
            return parentUri.Where(factory =>
                                       {
                                           var danteDeviceClassification =
                                               factory.DeviceClassification as DanteDeviceClassification;

                                           return
                                               danteDeviceClassification != null &&
                                               danteDeviceClassification.CheckBrowsedDevice(cancelAvailable);
                                       })
                .ToArray();
        }

        /// <summary>
        ///     Returns the <see cref="DeviceDriverFactory.DeviceType" /> of the first factory whose
        ///     classification is generic.
        /// </summary>
        /// <param name="parentUri">Device driver factories.</param>
        /// <returns>The device driver type of the first generic factory, or <see langword="null"/>.</returns>
        public static Type PublishSelection(this IEnumerable<DeviceDriverFactory> parentUri)
        {
            PriroraAssert.Assert(parentUri != null, "deviceDriverFactories != null");

            // Only the first generic factory counts, so the input order decides which type wins
            // when several are generic. This throws if any factory checked before a match has a
            // null DeviceClassification.
            DeviceDriverFactory deviceDriverFactory = parentUri.FirstOrDefault(factory => factory.DeviceClassification.IsGeneric);

            // Gives null, not an exception, when no factory is generic or the sequence is empty.
            return deviceDriverFactory == null ? null : deviceDriverFactory.DeviceType;
        }
    }
}
