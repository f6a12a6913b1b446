/*
 * Creates stage box device drivers from a fixed table of four driver types, each built from a host
 * and an index. The classifications it reports are derived once from that same table by reading
 * each type's DeviceClassificationAttribute, so adding a type to the table also advertises its
 * classification.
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
    class DeviceEventArgsOutlineAttribute : ICreatesDeviceDrivers
    {
        static readonly Dictionary<Type, Func<IHostsDevices, ushort, LineInvokerOutlineAttribute>> driverFactories =
          new Dictionary<Type, Func<IHostsDevices, ushort, LineInvokerOutlineAttribute>>
        {
            {typeof(D3232DeviceDriver),(host, index) => new D3232DeviceDriver(host, index) },
            { typeof(Ml3232DeviceDriver),(host, index) => new Ml3232DeviceDriver(host, index)},
            {typeof(MlI32DeviceDriver),(host, index) => new MlI32DeviceDriver(host, index)},
            {typeof(MlO32DeviceDriver),(host, index) => new MlO32DeviceDriver(host, index)},
        };
        /// <summary>
        /// Built after driverFactories because static field initializers run in textual order;
        /// ToDictionary throws during type initialization if two driver types carry the same
        /// classification.
        /// </summary>
        static readonly Dictionary<Classification, Type> supportedClassifications = driverFactories.Keys
          .ToDictionary(
            type => AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(type, false).Classification,
            type => type);

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications =>
          supportedClassifications;
            
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceType, IHostsDevices 
            host, int indexOrDaisy)
        {
            // Only the four types in driverFactories are accepted; any other type throws instead
            // of returning null.
            if (!driverFactories.ContainsKey(deviceType))
            {
                throw new NotSupportedException(
                  string.Format("Stage box driver factory does not support {0}", deviceType));
            }

            try
            {
                // The int index is cast to ushort without a range check in the default unchecked
                // context, so 70000 becomes 4464; any exception from a driver constructor is
                // swallowed and the caller receives null.
                return driverFactories[deviceType].Invoke(
                       host, (ushort)indexOrDaisy);
            }
            catch
            {
                // If the index doesn't make sense then create does not occur
                return null;
             }

        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }
    }
}
