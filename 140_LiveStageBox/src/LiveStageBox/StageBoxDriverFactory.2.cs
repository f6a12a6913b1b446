/*
 * Builds stage box drivers from a fixed table of four driver types and their constructors. When
 * the class initializes, it derives the supported classifications from that table by reading each
 * type's DeviceClassificationAttribute. Adding a type to the table therefore also makes its
 * classification supported.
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
    internal class StageBoxDriverFactory : ICreatesDeviceDrivers
    {
        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>> driverConstructors = 
            new Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>>
        {
            { typeof(D3232DeviceDriver), (host, index) => new D3232DeviceDriver(host, index) },
            { typeof(Ml3232DeviceDriver), (host, index) => new Ml3232DeviceDriver(host, index) },
            { typeof(MlI32DeviceDriver), (host, index) => new MlI32DeviceDriver(host, index) },
            { typeof(MlO32DeviceDriver), (host, index) => new MlO32DeviceDriver(host, index) }
        };
        /// <summary>
        /// ToDictionary throws if two driver types share a classification, which would fail the
        /// class's static initialization.
        /// </summary>
        private static readonly Dictionary<Classification, Type> supportedClassifications = driverConstructors.Keys.ToDictionary(
            type => AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(type, false).Classification, type => type);

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get { return supportedClassifications; }
        }

        /// <summary>
        /// Unknown types throw NotSupportedException, while a constructor that throws yields null.
        /// The int index is cast to ushort, which in an unchecked context wraps 70000 to 4464.
        /// </summary>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int index)
        {
            if (!driverConstructors.ContainsKey(driverType))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", driverType));
            }

            try
            {
                return driverConstructors[driverType](host, (ushort) index);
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
