/*
 * Creates stage box drivers by driver type. A static table maps each of the four types to a
 * delegate that takes the host and a chain index. A second table, derived from the first, maps
 * each type's DeviceClassificationAttribute classification back to that type. CreateDeviceDriver
 * takes a type such as the one StageBoxDetector reports. It throws for a type not in the table and
 * returns null if the driver constructor fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    /// <summary>
    /// Provides LiveStageBox stage box instances
    /// </summary>
    internal class StageBoxDriverFactory : ICreatesDeviceDrivers
    {
        static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDriver>>
            driverConstructors = new Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDriver>>
            {
                { typeof (D3232DeviceDriver), (h, j) => new D3232DeviceDriver(h, j) },
                { typeof (Ml3232DeviceDriver), (h, j) => new Ml3232DeviceDriver(h, j) },
                { typeof (MlI32DeviceDriver), (h, j) => new MlI32DeviceDriver(h, j) },
                { typeof (MlO32DeviceDriver), (h, j) => new MlO32DeviceDriver(h, j) },
            };

        /// <summary>
        /// Built from driverConstructors when the class initialises. ToDictionary throws
        /// ArgumentException if two driver types carry the same classification.
        /// </summary>
        static readonly Dictionary<Classification, Type> supportedClassifications =
            driverConstructors.Keys.ToDictionary(
                d => d.GetAttribute<DeviceClassificationAttribute>().Classification, 
                d => d);

        /// <summary>
        /// Classes supported by this factory
        /// </summary>
        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications { get { return supportedClassifications; } }

        /// <summary>
        /// Create LiveStageBox device
        /// </summary>
        /// <param name="deviceClassType"></param>
        /// <param name="host"></param>
        /// <param name="relativeIndex"></param>
        /// <returns></returns>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceClassType, IHostsDevices host, int relativeIndex)
        {
            // An unknown type is a caller error and raises NotSupportedException. Construction
            // failures, by contrast, are reported as null below.
            if (!driverConstructors.ContainsKey(deviceClassType))
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", deviceClassType));

            // Any exception from a driver constructor is swallowed, so callers must treat a null
            // result as a failed creation.
            try
            {
                // In an unchecked context the cast wraps out-of-range values, so a relativeIndex
                // of 65536 becomes chain index 0 and -1 becomes 65535.
                return driverConstructors[deviceClassType](host, (ushort) relativeIndex);
            }
            catch (Exception)
            {
                // return null if failed
                return null;
            }
        }

        /// <summary>
        /// Name of component
        /// </summary>
        /// <returns>Name of component</returns>
        public override string ToString() { return "StageBox driver factory"; }
    }
}
