/*
 * Creates stage box drivers from a driver type, using a fixed table of constructor delegates, and
 * publishes which device classifications those types support. The classification table is derived
 * once from the DeviceClassificationAttribute on each type in the constructor table, so both
 * tables list the same types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveStageBox
{
    internal class LiveStageBoxDeviceFactory : ICreatesDeviceDrivers
    {
        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>> driverConstructors = new Dictionary
            <Type, Func<IHostsDevices, ushort, StageBoxDeviceDriver>>()
            {
                {typeof (D3232DeviceDriver), (host, index) => new D3232DeviceDriver(host, index)},
                {typeof (Ml3232DeviceDriver), (host, index) => new Ml3232DeviceDriver(host, index)},
                {typeof (MlI32DeviceDriver), (host, index) => new MlI32DeviceDriver(host, index)},
                {typeof (MlO32DeviceDriver), (host, index) => new MlO32DeviceDriver(host, index)}
            };

        /// <summary>
        /// Static initialisers run in textual order, so this must follow driverConstructors. Two
        /// types with the same classification would make ToDictionary throw and type initialisation
        /// fail.
        /// </summary>
        private static readonly Dictionary<Classification, Type> supportedClassifications = driverConstructors.Keys
            .ToDictionary(type => type.GetAttribute<DeviceClassificationAttribute>(false).Classification, type => type);

        #region ICreatesDeviceDrivers Members

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get { return supportedClassifications; }
        }

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int index)
        {
            // Unknown types throw before the try block, so this NotSupportedException reaches the
            // caller, unlike failures inside a driver constructor.
            if (!driverConstructors.ContainsKey(driverType))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", driverType));
            }

            try
            {
                // The int index is narrowed without a check, so 65537 becomes 1. Any exception
                // from the driver constructor is traced and turned into a null return.
                return driverConstructors[driverType](host, (ushort) index);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Stage box driver factory could not create {0}: {1}", driverType, ex);
            }
            return null;
        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }

        #endregion
    }
}
