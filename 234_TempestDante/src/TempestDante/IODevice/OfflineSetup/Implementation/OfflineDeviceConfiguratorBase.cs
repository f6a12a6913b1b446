/*
 * Abstract partial implementation of IConfiguresOfflineDevices in which most device-based
 * operations are unavailable. Reading all configurations, looking up by driver, creating,
 * reassigning and reconfiguring throw NotSupportedException. Adding and removing a Dante device
 * are no-ops that return null and false. Uid lookup, deassignment, deletion and every event are
 * left abstract for a subclass to supply.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.NetworkTypes.IODevice;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class OfflineDeviceConfiguratorBase
        : IConfiguresOfflineDevices
    {
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The uid-keyed lookup is the only lookup a subclass must provide; the driver-keyed
        /// overload below always throws.
        /// </summary>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(
            DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Explicit implementations are reachable only through the interface; this one creates
        /// nothing and always returns null.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device,
                                                                      bool? wasEverNetworked)
        {
            return null;
        }

        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver device)
        {
            return false;
        }

        /// <summary>
        /// Each uid-based operation is left to subclasses, including what their bool results
        /// report.
        /// </summary>
        public abstract bool DeassignConfiguration(ushort configUid);
        public abstract bool DeleteConfiguration(ushort configUid);
        public abstract void DeleteAllConfigurations();

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(
            DanteDeviceClassification classification)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid,
                                                              DanteDeviceDriver device)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities)
        {
            throw new NotSupportedException();
        }

        protected OfflineDeviceConfiguratorBase()
        {
        }

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
        public abstract event EventHandler ConfigurationCollectionChanged;
    }
}
