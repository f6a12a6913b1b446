/*
 * Builds device drivers for a stage box host by looking up the requested driver type in a fixed
 * table of constructor delegates. The same table also supplies the classifications the factory
 * advertises. Each driver type's classification comes from its DeviceClassificationAttribute. MEF
 * exports a single shared instance under both the interface and the concrete type. Creation
 * failures are traced and returned as null instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    [Export(typeof(ICreatesDeviceDrivers))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SymbolInfoBuilderType : ICreatesDeviceDrivers
    {
        /// <summary>
        /// Fills both tables once per AppDomain, so callers see fixed, read-only contents after
        /// that.
        /// </summary>
        static SymbolInfoBuilderType()
        {
            driverCreators = new Dictionary<System.Type, Func<IHostsDevices, ushort, ActionFactoryBuilderType>>
            {
                { typeof(D3232DeviceDriver), CreateD3232 },
                { typeof(Ml3232DeviceDriver), CreateMl3232 },
                { typeof(MlI32DeviceDriver), CreateMlI32 },
                { typeof(MlO32DeviceDriver), CreateMlO32}
            };

            // ToDictionary throws if two driver types report the same classification, which would
            // make the type initializer fail.
            supportedClassifications = driverCreators.Keys.ToDictionary<System.Type, Classification, System.Type>(GetClassification, Identity);
        }


        Dictionary<Classification, System.Type> ICreatesDeviceDrivers.SupportedClassifications { get { return supportedClassifications; } }

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(System.Type driverType,  IHostsDevices host, int address)
        {
            ActionFactoryBuilderType.activeManagerAndrootName.TraceEvent(TraceEventType.Verbose, 0, "Factory.CreateDeviceDriver \"{0}\" on {1}.", driverType, host.Id);
            // Checks the table first so that an unknown type raises NotSupportedException rather
            // than a lookup error.
            if (!SymbolInfoBuilderType.driverCreators.ContainsKey(driverType))
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", driverType));
            try
            {
                // The cast to ushort keeps only the low 16 bits, so an address of 70000 becomes
                // 4464.
                return SymbolInfoBuilderType.driverCreators[driverType](host, (ushort)address);
            }
            catch (Exception ex)
            {
                // Constructor exceptions are logged with the type and host, and callers must
                // handle the null result.
                ActionFactoryBuilderType.activeManagerAndrootName.TraceEvent(TraceEventType.Error, 0, "Factory.CreateDeviceDriver \"{0}\" on {1} failed: {2}", driverType, host.Id, ex);
                return null;
            }
        }

        public override String ToString()
        {
            return "StageBox driver factory";
        }

        private static ActionFactoryBuilderType CreateD3232(IHostsDevices host, ushort address)
        {
            return new D3232DeviceDriver(host, address);
        }

        private static ActionFactoryBuilderType CreateMl3232(IHostsDevices host, ushort address)
        {
            return new Ml3232DeviceDriver(host, address);
        }

        private static ActionFactoryBuilderType CreateMlI32(IHostsDevices host, ushort address)
        {
            return new MlI32DeviceDriver(host, address);
        }

        private static ActionFactoryBuilderType CreateMlO32(IHostsDevices host, ushort address)
        {
            return new MlO32DeviceDriver(host, address);
        }

        /// <summary>
        /// Reads the classification attribute declared directly on the driver type, ignoring
        /// inherited attributes.
        /// </summary>
        private static Classification GetClassification(System.Type driverType)
        {
            return AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(driverType, false).Classification;
        }

        private static System.Type Identity(System.Type driverType)
        {
            return driverType;
        }

        private static readonly Dictionary<System.Type, Func<IHostsDevices, ushort, ActionFactoryBuilderType>> driverCreators;
        private static readonly Dictionary<Classification, System.Type> supportedClassifications;
    }
}
