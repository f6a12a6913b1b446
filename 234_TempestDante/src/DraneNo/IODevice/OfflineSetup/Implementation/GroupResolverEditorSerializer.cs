/*
 * Partially stubs the offline-configuration interface. Listing all configurations, lookup by
 * driver, creation from a classification, reassignment and reconfiguration always throw
 * NotSupportedException. Adding a device returns null and removing one returns false. Lookup,
 * deassignment and deletion by numeric uid, plus every change event, are left abstract for
 * subclasses.
 */
using System;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
    internal abstract class GroupResolverEditorSerializer:IConfiguresOfflineDevices
    {
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations => throw new NotSupportedException();
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Returns null instead of throwing, so callers must treat a null result as no device
        /// added; the nullable flag is ignored.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver parentUri, bool? cancelAvailable)
        {
            return null;
        }

        /// <summary>
        /// Always reports failure without looking at the driver.
        /// </summary>
        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver parentUri)
        {
            return false;
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification parentUri)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Overloads the driver-based lookup with a 16-bit uid, so valid uids range from 0 to
        /// 65535.
        /// </summary>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);


        public abstract bool DeassignConfiguration(ushort configUid);

        public abstract bool DeleteConfiguration(ushort configUid);

        public abstract void DeleteAllConfigurations();

        /// <summary>
        /// Subclasses decide when these events fire; nothing here raises them.
        /// </summary>
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
        public abstract event EventHandler ConfigurationCollectionChanged;

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort parentUri, DanteDeviceDriver cancelAvailable)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.Reconfigure(ushort parentUri, PRIRORA.NetworkTypes.IODevice.Capabilities cancelAvailable)
        {
            throw new NotSupportedException();
        }
    }
}
