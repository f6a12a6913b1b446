/*
 * Shared MEF factory, exported under both ICreatesDeviceDrivers and its own type, that builds
 * stage-box drivers from a driver Type. A map from type to constructor delegate does the creation,
 * and the supported classifications are derived once from each type's
 * DeviceClassificationAttribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    [Export(typeof(ICreatesDeviceDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class DeviceDriverFactory : ICreatesDeviceDrivers
    {
        /// <summary>
        /// Each delegate passes the host along and narrows the index to ushort.
        /// </summary>
        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, AssemblyStackActivityService>> DeviceMap =
            new Dictionary<Type, Func<IHostsDevices, ushort, AssemblyStackActivityService>>
            {
                { typeof(D3232DeviceDriver), (host, i) => new D3232DeviceDriver(host, i) },
                { typeof(Ml3232DeviceDriver), (host, i) => new Ml3232DeviceDriver(host, i) },
                { typeof(MlI32DeviceDriver), (host, i) => new MlI32DeviceDriver(host, i) },
                { typeof(MlO32DeviceDriver), (host, i) => new MlO32DeviceDriver(host, i) },
            };

        /// <summary>
        /// Built once during type initialization. Duplicate classifications would make ToDictionary
        /// throw and the factory type would fail to initialize.
        /// </summary>
        private static readonly Dictionary<Classification, Type> DeviceTypeMap =
            DeviceMap.Keys.ToDictionary(t => t.GetAttribute<DeviceClassificationAttribute>(false).Classification, t => t);

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications => DeviceTypeMap;

        /// <summary>
        /// An unsupported type throws NotSupportedException, while any exception from a driver
        /// constructor is swallowed and null is returned. In an unchecked context the ushort cast
        /// wraps, so index 65536 becomes 0.
        /// </summary>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type type, IHostsDevices host, int index)
        {
            if (!DeviceMap.ContainsKey(type))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", type));
            }
            try
            {
                return DeviceMap[type](host, (ushort)index);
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
