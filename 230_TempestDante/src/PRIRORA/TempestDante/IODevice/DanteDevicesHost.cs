using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.AllowedDevices;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides access to the DanteDevices physically connected to the local IO Network.
    /// </summary>
    public sealed class DanteDevicesHost : PRIRORA.IODevice.DevicesHost, IAllowedDevicesHost
	{
        /// <summary>
        /// Prevents a default instance of the DanteDevicesHost type from being created.
        /// </summary>
        private DanteDevicesHost()
        {
			// The host is built once through the Lazy singleton, so these subscriptions and the
			// registration happen only once.
			AcceptsAttachments = true;

            NetworkStatus = NetworkStatus.Online;
			// Subscribe before registering so a feature state change that arrives during
			// registration is not missed.
			NetManager.Instance.AllowedDevicesDatabase.FeatureActiveStateChangedEventHandler += OnFeatureActiveStateChanged;
            NetManager.Instance.AllowedDevicesDatabase.RegisterAllowedDevicesHost(this);
        }

        /// <summary>
        /// The singleton instance of the DanteDevicesHost type.
        /// </summary>
        private static readonly Lazy<DanteDevicesHost> _instance = new Lazy<DanteDevicesHost>(() => new DanteDevicesHost());


        /// <summary>
        /// The singleton instance of the DanteDevicesHost type.
        /// </summary>
        public static DanteDevicesHost Instance => _instance.Value;

        /// <summary>
        /// Registers the specified classification in this DanteDevicesHosts supported classification list.
        /// </summary>
        /// <param name="classification">The classification to register.</param>
        public void RegisterSupportedClassification(DanteDeviceClassification classification)
        {
            // Null and duplicate classifications are ignored, so registering twice is harmless.
            if (classification == null || SupportedClassifications.Contains(classification))
            {
                return;
            }

            AddSupportedClassification(classification);
        }

        /// <inheritdoc />
        public override int Id => 0;

        /// <inheritdoc />
        public override AssignerRegularity Regularity => AssignerRegularity.PerRemoteIODevice;

        /// <inheritdoc />
		public override string BuildDeviceName(DeviceDriverBase deviceDriver)
        {
            return deviceDriver.Name;
        }

        /// <summary>
        /// Generates a unique index for the current settings.
        /// </summary>
        /// <param name="hostingIndex">The hosting index of the current settings.</param>
        /// <returns>True if able to generate a unique hosting index, false otherwise.</returns>
        public bool GenerateHostingIndex(out ushort hostingIndex)
        {
            // Takes the lowest index no hosted device uses. With indices 0, 1 and 3 taken, this
            // yields 2. If all 65535 values are taken, First throws instead of returning false.
            hostingIndex = Enumerable.Range(0, ushort.MaxValue).Select(number => (ushort)number).First(IsHostingIndexAvailable);
            return true;
        }

        /// <inheritdoc />
        public override string ToString() => "Dante";

        public string GetDeviceName(HostID hostId)
        {
            PriroraAssert.Assert(hostId.IsSet, "hostId.IsSet false, this should be true.");
            // At most one Dante driver is expected per host index; null means no device is hosted
            // at that index.
            var deviceDrivers = HostedDevices.OfType<DanteDeviceDriver>().Where(device => device.NetHost.Address.HostID == hostId).ToArray();
            if (deviceDrivers.Any())
            {
                PriroraAssert.Assert(deviceDrivers.Count() == 1);
                return deviceDrivers[0].Name;
            }
            return null;
        }

        public RestrictedChannelId GetRestrictedChannelId(Address address)
        {
            var deviceDrivers = HostedDevices.OfType<DanteDeviceDriver>().Where(device => device.NetHost.Address.HostID == address.HostID).ToArray();
            if (deviceDrivers.Any())
            {
                PriroraAssert.Assert(deviceDrivers.Count() == 1);
                // SubHost is cast to SubHostId without a range check; a subhost the mapping does
                // not know gives Unknown, which is handled below.
                var subHostId = (SubHostId)Enum.ToObject(typeof(SubHostId), address.SubHost);
                var restrictedChannelType = subHostId.ToRestrictedChannelType();
                if (restrictedChannelType == RestrictedChannelType.Unknown)
                {
                    return RestrictedChannelId.Invalid;
                }
                var deviceIOCollection = deviceDrivers[0].GetDeviceIOCollection(subHostId);
                var indexOfIO = GetIndexOfIO(address, subHostId);
                PriroraAssert.Assert(indexOfIO >= 0, "indexOfIO is negative");
                // Destination addresses map to device outputs and source addresses to inputs; an
                // out-of-range index gives null, which becomes Invalid.
                var deviceIO = (address.IsDestination ? deviceIOCollection?.Outputs : deviceIOCollection?.Inputs)?.ToArray().ElementAtOrDefault(indexOfIO);
                // The returned ID carries the DeviceIO's own Number, not the list position.
                return deviceIO == null ? RestrictedChannelId.Invalid : new RestrictedChannelId(restrictedChannelType, (int)deviceIO.Number);
            }
            return RestrictedChannelId.Invalid;
        }

        /// <summary>
        /// Gets the index based on the SubHostId of the address.
        /// </summary>
        /// <param name="address">The address of the device.</param>
        /// <param name="subHostId">The SubHostId of the address.</param>
        /// <returns>The index for the SubHost subscription.</returns>
        private int GetIndexOfIO(Address address, SubHostId subHostId)
        {
            switch (subHostId)
            {
                case SubHostId.Rensavia:
                    ushort rensaviaChannelIndex = address.IO;
                    ushort component = address.Component;
                    // RENSAVIA channels come in pairs. For index 3, an even component gives 6 - 1 = 5
                    // and an odd component gives 5 - 1 = 4.
                    int channelOffset = rensaviaChannelIndex * 2;
                    return (component % 2 == 0 ? channelOffset : channelOffset - 1) - 1; // Return the 0-based chnIndex.
                default:
                    // Other subhosts use a 1-based index here, so index 1 maps to position 0.
                    return address.IO - 1;
            }
        }

        /// <summary>
        /// Method called when the active state of the allowed devices feature changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFeatureActiveStateChanged(object sender, EventArgs e)
        {
            foreach (var deviceDriver in HostedDevices.OfType<DanteDeviceDriver>())
            {
                // Every hosted Dante driver's allowed state is recomputed by name whenever the
                // feature is switched on or off.
                deviceDriver.IsAllowed = NetManager.Instance.AllowedDevicesDatabase.IsDeviceAllowed(deviceDriver.Name);
            }
        }

        private bool IsHostingIndexAvailable(ushort hostingIndex)
        {
            return HostedDevices.All(device => device.IndexOnHost != hostingIndex);
        }
	}
}
