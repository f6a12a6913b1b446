/*
 * Abstract base implementing IConfiguresOfflineDevices that leaves configuration lookup by uid,
 * deassigning, deleting and the five configuration events to derived classes, while giving fixed
 * behaviour to the remaining members. Reading the configuration list, looking up by driver,
 * creating, reassigning and reconfiguring all throw NotSupportedException. Adding a Dante device
 * returns null and removing one returns false. Code written against the interface must therefore
 * be ready for exceptions, a null configuration or a false result when the instance derives from
 * this class.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "This is a stub class; the implementation is meaningless.")]
    internal abstract class ActivitySetToolboxSite : IConfiguresOfflineDevices
    {
        protected ActivitySetToolboxSite()
        {
        }

        #region stubs

        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lookup by uid is the only lookup derived classes must provide; the driver-based overload
        /// below throws for every input.
        /// </summary>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Explicit interface member, reachable only through an IConfiguresOfflineDevices
        /// reference; it registers nothing and returns null whatever device or browse flag is
        /// passed.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device, bool? hasEverBeenBrowsed)
        {
            return null;
        }

        /// <summary>
        /// Always reports false, so callers see every removal as not having happened.
        /// </summary>
        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver device)
        {
            return false;
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification classification, NetworkTypes.IODevice.Capabilities capabilities)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver device)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, NetworkTypes.IODevice.Capabilities capabilities)
        {
            throw new NotSupportedException();
        }

        public abstract bool DeassignConfiguration(ushort configUid);

        public abstract bool DeleteConfiguration(ushort configUid);

        public abstract void DeleteAllConfigurations();

        #region Configuration Updates Events
        
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        public abstract event EventHandler<ConfigurationEventArgs>
            ConfigurationPropertiesChanged;

        public abstract event EventHandler ConfigurationCollectionChanged;

        #endregion

        #endregion
    }

  
}
