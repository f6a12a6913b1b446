/*
 * Builds stage box drivers from a driver type, such as one returned by the detector. A static
 * table maps each of the four supported driver types to a constructor delegate. A second table is
 * derived from it by reading each type's DeviceClassificationAttribute, so the offered
 * classifications match the types that can be built. CreateDeviceDriver throws
 * NotSupportedException for an unknown type and returns null if the constructor throws.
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
    class LiveStageBoxDeviceDriverFactory : ICreatesDeviceDrivers
    {
        static readonly Dictionary<Type, Func<IHostsDevices, ushort, LiveStageBoxDeviceDriver>> constructors =
            new Dictionary<Type, Func<IHostsDevices, ushort, LiveStageBoxDeviceDriver>>
            {
                { typeof(D3232DeviceDriver), (host, index) => new D3232DeviceDriver(host, index) },
                { typeof(Ml3232DeviceDriver), (host, index) => new Ml3232DeviceDriver(host, index) },
                { typeof(MlI32DeviceDriver), (host, index) => new MlI32DeviceDriver(host, index) },
                { typeof(MlO32DeviceDriver), (host, index) => new MlO32DeviceDriver(host, index) },
            };

        /// <summary>
        /// Built from constructors.Keys, so adding a driver there also adds its classification. If
        /// two types shared a classification, ToDictionary would throw during static
        /// initialization.
        /// </summary>
        static readonly Dictionary<Classification, Type> supportedClassifications = constructors.Keys
            .ToDictionary(
                type => type.GetAttribute<DeviceClassificationAttribute>(false).Classification,
                type => type);

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications => supportedClassifications;

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(
            Type deviceDriverClass,
            IHostsDevices host,
            int index)
        {
            if (!constructors.ContainsKey(deviceDriverClass))
            {
                throw new NotSupportedException(
                    string.Format("Stage box driver factory does not support {0}", deviceDriverClass));
            }

            try
            {
                // The int index is cast to ushort; in an unchecked context 65536 becomes 0.
                return constructors[deviceDriverClass](host, (ushort)index);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }
    }
}
