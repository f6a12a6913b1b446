/*
 * Base class for offline device configurators. The lookup, deassign and delete members and the
 * five configuration events are left abstract for subclasses. The remaining members behave in
 * fixed ways: the public collection getter and the lookup by driver throw NotSupportedException.
 * Of the explicit interface members, adding returns null, removing returns false, and creating,
 * reassigning and reconfiguring throw. The explicit members are reachable only through an
 * IConfiguresOfflineDevices reference.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Provides no-op implementations of <see cref="IConfiguresOfflineDevices"/> methods.
    /// </summary>
    internal abstract class OfflineDeviceConfiguratorBase : IConfiguresOfflineDevices
    {
        /// <summary>
        /// Every member a subclass must supply is keyed by the ushort configuration uid, the same
        /// value a configuration exposes as its Uid.
        /// </summary>
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        public abstract bool DeassignConfiguration(ushort configUid);

        public abstract bool DeleteConfiguration(ushort configUid);

        public abstract void DeleteAllConfigurations();

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        public abstract event EventHandler ConfigurationCollectionChanged;

        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get { throw new NotSupportedException(); }
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Callers that add a device through this base get no configuration back, and callers that
        /// remove one get false. Neither call throws.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device, bool? wasNetworked)
        {
            return null;
        }

        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver device)
        {
            return false;
        }

        /// <summary>
        /// The three mutating interface members below all throw, so a caller must either expect
        /// NotSupportedException or use a subclass that re-implements the interface.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification classification)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver device)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities)
        {
            throw new NotSupportedException();
        }
    }
}
