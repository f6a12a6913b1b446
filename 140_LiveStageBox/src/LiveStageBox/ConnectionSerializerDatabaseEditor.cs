/*
 * Maps each supported stage box driver type to a constructor, and exposes the device
 * classification read from each type's attribute. A caller first looks up which type handles a
 * classification, then asks for an instance bound to a host and chain position. Unsupported types
 * are rejected with an exception, while a failure inside a driver constructor yields null.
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
    internal class ConnectionSerializerDatabaseEditor : ICreatesDeviceDrivers
    {
        public ConnectionSerializerDatabaseEditor()
        {
        }

        /// <summary>
        /// Single source of the supported types; the classification table below is derived from its
        /// keys.
        /// </summary>
        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, MethodStreamDatabaseEditor>> driverConstructors =
            new Dictionary<Type, Func<IHostsDevices, ushort, MethodStreamDatabaseEditor>>
            {
                {typeof (D3232DeviceDriver), (host, indexInChain) => new D3232DeviceDriver(host, indexInChain)},
                {typeof (Ml3232DeviceDriver), (host, indexInChain) => new Ml3232DeviceDriver(host, indexInChain)},
                {typeof (MlI32DeviceDriver), (host, indexInChain) => new MlI32DeviceDriver(host, indexInChain)},
                {typeof (MlO32DeviceDriver), (host, indexInChain) => new MlO32DeviceDriver(host, indexInChain)}
            };

        /// <summary>
        /// Declared after driverConstructors because static initializers run in text order;
        /// ToDictionary throws if two driver types carry the same classification.
        /// </summary>
        private static readonly Dictionary<Classification, Type> supportedClassifications =
            driverConstructors.Keys.ToDictionary(type => type.GetAttribute<DeviceClassificationAttribute>(false).Classification,
                type => type);

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get { return supportedClassifications; }
        }

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceType, IHostsDevices host, int index)
        {
            if (!driverConstructors.ContainsKey(deviceType))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", deviceType));
            }

            try
            {
                // The index is narrowed to ushort, so in an unchecked context 65536 becomes 0.
                return driverConstructors[deviceType](host, (ushort) index);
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
