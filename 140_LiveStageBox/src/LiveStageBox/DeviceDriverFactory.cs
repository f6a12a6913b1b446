/*
 * Builds stage box driver instances from a driver type, using a fixed table that maps each of four
 * driver types to a constructor delegate. The same table's keys, each paired with the
 * Classification from its DeviceClassificationAttribute, form the SupportedClassifications map.
 * CreateDeviceDriver rejects unknown types with an exception and returns null when a constructor
 * itself throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.UtilsLib;
namespace LiveStageBox
{
    /// <summary>
    /// Produces new instances of LiveStageBox device drivers.
    /// </summary>
    internal class DeviceDriverFactory : ICreatesDeviceDrivers
    {
        public DeviceDriverFactory()
        {
        }

        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>> DriverConstructors = new Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>>
        {
            { typeof(D3232DeviceDriver), (host, index) => new D3232DeviceDriver(host, index) },
            { typeof(Ml3232DeviceDriver), (host, index) => new Ml3232DeviceDriver(host, index) },
            { typeof(MlI32DeviceDriver), (host, index) => new MlI32DeviceDriver(host, index) },
            { typeof(MlO32DeviceDriver), (host, index) => new MlO32DeviceDriver(host, index) },
        };

        /// <summary>
        /// ToDictionary throws if two driver types carry the same classification, which would make
        /// this type's static initialization fail.
        /// </summary>
        private static readonly Dictionary<Classification, Type> 
            Classifications = DriverConstructors.Keys.ToDictionary(type => AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(type, false).Classification, type => type);
 
        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications => Classifications;

        /// <summary>
        /// An unknown driverType throws NotSupportedException, while a constructor failure returns
        /// null, so callers must handle both outcomes.
        /// </summary>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int index)
        {
            if (!DriverConstructors.ContainsKey(driverType))
                throw new NotSupportedException($"Stage box driver factory does not support {driverType}");

            try
            {
                // In the default unchecked context the int index is truncated to ushort, so 65536
                // would become 0.
                return DriverConstructors[driverType].Invoke(host, (ushort)index);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString() => "StageBox driver factory";
    }

}
