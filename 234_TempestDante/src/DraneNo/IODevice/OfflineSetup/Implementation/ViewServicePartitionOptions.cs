/*
 * Abstract base for IConfiguresOfflineDevices whose members fall into three groups. Lookup by
 * numeric configuration id, the five events, and deassign and delete are abstract, so subclasses
 * supply them. Adding and removing Dante devices are inert and return null and false. The device
 * list, lookup by driver, creation, reassignment and reconfiguration throw NotSupportedException.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
    internal abstract class ViewServicePartitionOptions : IConfiguresOfflineDevices
    {
        /// <summary>
        /// This property is public rather than explicit, so reading it through a class-typed
        /// reference also throws.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        public abstract event EventHandler ConfigurationCollectionChanged;

        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        /// <summary>
        /// This overload takes a driver instead of an id; only the ushort overload is left to
        /// subclasses.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(
          DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(
          DanteDeviceDriver deviceDriver,
          bool? isLocked)
        {
            // This returns null instead of throwing, so callers must check the result. The
            // isLocked argument is not used.
            return null;
        }

        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver deviceDriver) => false;

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(
          DanteDeviceClassification classification,
          Capabilities capabilities)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration(
          ushort configUid,
          DanteDeviceDriver deviceDriver)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Changing the capabilities of an existing id is unsupported, like creation and
        /// reassignment above.
        /// </summary>
        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities) => throw new NotSupportedException();

        /// <summary>
        /// All removal by configuration id is left to the derived class.
        /// </summary>
        public abstract bool DeassignConfiguration(ushort configUid);

        public abstract bool DeleteConfiguration(ushort configUid);

        public abstract void DeleteAllConfigurations();
    }
}
