using SolteRen;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides a storage point for DanteDeviceDrivers.
    /// </summary>
    public class DeviceDriverLookup
    {
        private DeviceDriverLookup() { }

        private static readonly Lazy<DeviceDriverLookup> _instance = new Lazy<DeviceDriverLookup>(() => new DeviceDriverLookup());

        /// <summary>
        /// Gets the singleton DeviceDriverLookup instance.
        /// </summary>
        public static DeviceDriverLookup Instance => _instance.Value;

        /// <summary>
        /// Gets an array containing all DanteDeviceDrivers.
        /// </summary>
        public DanteDeviceDriver[] AllDevices => DanteDevicesHost.Instance.HostedDevices.Cast<DanteDeviceDriver>().ToArray();

        internal HashSet<DanteDeviceDriver> FindDeviceDrivers(Func<DanteDeviceDriver, bool> predicate)
        {
            PriroraAssert.Assert(predicate != null);

            return DanteDevicesHost.Instance.HostedDevices.GetDeviceDrivers<DanteDeviceDriver>(predicate);
        }

        internal HashSet<DanteDeviceDriver> FindDeviceDrivers(DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != (DeviceId)null);
            var deviceIdText = deviceId.ToString();
            // A driver matches on an exact DanteDeviceId, or when its DeviceId text contains the
            // ID as a substring; a null DeviceId never matches.
            return FindDeviceDrivers(device => deviceId.Equals(device.DanteDeviceId) || (device.DeviceId?.Contains(deviceIdText) ?? false));
        }

        /// <summary>
        /// Finds the DanteDeviceDrivers with the name specified.
        /// </summary>
        /// <param name="deviceName">The name of the device to find.</param>
        /// <param name="allowPartialNameMatch">Specifies whether the name must match exactly.</param>
        /// <returns>All DanteDeviceDrivers with the specified name.</returns>
        public DanteDeviceDriver[] GetDeviceDrivers(string deviceName, bool allowPartialNameMatch = false)
        {
            PriroraAssert.Assert(deviceName != null);
			// Exact matches are case-sensitive.
			HashSet<DanteDeviceDriver> exactMatchedDeviceDrivers = FindDeviceDrivers(device => device.Name == deviceName);
            if (!allowPartialNameMatch)
            {
                return exactMatchedDeviceDrivers.ToArray();
            }

            // Exact matches are excluded so no driver appears twice, and they stay listed first in
            // the result.
            var deviceDriversWithMatch = FindDeviceDrivers(device => device.Name.Contains(deviceName) && !exactMatchedDeviceDrivers.Contains(device));
            return exactMatchedDeviceDrivers.Concat(deviceDriversWithMatch).ToArray();
        }

		/// <summary>
		/// Finds DanteDeviceDrivers which are compatible with the browsed device.
		/// </summary>
		/// <param name="browsedDeviceProperties">Properties of the browsed device.</param>
		/// <param name="devicesClashingOnModel">Devices that match the ID but are not compatible with the browsed device.</param>
		/// <returns>A HashSet containing the DanteDeviceDriver objects.</returns>
		public HashSet<DanteDeviceDriver> GetDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, out HashSet<DanteDeviceDriver> devicesClashingOnModel)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null);
            var deviceDrivers = new HashSet<DanteDeviceDriver>();
            // devicesClashingOnModel stays null unless at least one ID match fails the
            // compatibility check.
            devicesClashingOnModel = null;
            DeviceId deviceId = browsedDeviceProperties.DeviceId;
            if (deviceId != null)
            {
                foreach (var deviceDriver in FindDeviceDrivers(deviceId))
                {
                    if (deviceDriver.IsCompatibleWithBrowsedDevice(browsedDeviceProperties))
                    {
                        deviceDrivers.Add(deviceDriver);
                    }
                    else
                    {
                        if (devicesClashingOnModel == null)
                        {
                            devicesClashingOnModel = new HashSet<DanteDeviceDriver>();
                        }
                        devicesClashingOnModel.Add(deviceDriver);
                    }
                }
                // Any compatible ID match wins outright, and no name search is done.
                if (deviceDrivers.Count > 0)
                {
                    return deviceDrivers;
                }
            }
            string deviceName = browsedDeviceProperties.Name;
            // The name fallback also runs when the ID matched only incompatible drivers; those
            // drivers stay in devicesClashingOnModel.
            if (deviceName != null) { 
                deviceDrivers.AddRange(FindDeviceDrivers(device => !deviceDrivers.Contains(device) && device.IsCompatibleWithBrowsedDevice(browsedDeviceProperties) && string.Equals(deviceName, device.Name)));
            }
            return deviceDrivers;
        }

        /// <summary>
        /// Finds the DanteDeviceDriver specified by the DanteDeviceSettings.
        /// </summary>
        /// <param name="deviceSettings">The DanteDeviceSettings of the DanteDeviceDriver.</param>
        /// <returns>The DanteDeviceDriver specified by the DanteDeviceSettings, or null if none could be found.</returns>
        public DanteDeviceDriver GetDeviceDriver(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null);

            var classificationFilter = deviceSettings.Classification.Name;
            // The search is limited to drivers of the same classification, so a device with the
            // same ID or name but a different classification is never returned.
            var deviceDriversMatchingClassification = FindDeviceDrivers(device => device.Classification.Name == classificationFilter);

            string deviceId = deviceSettings.Id;
            // An ID match takes priority over a name match; a null ID can match a driver whose
            // DeviceId is also null.
            var deviceDriverFromId = deviceDriversMatchingClassification.FirstOrDefault(device => string.Equals(device.DeviceId, deviceId));
            if (deviceDriverFromId != null)
            {
                return deviceDriverFromId;
            }

            string deviceName = deviceSettings.Name;
            return deviceDriversMatchingClassification.FirstOrDefault(device => string.Equals(device.Name, deviceName));
        }

        /// <summary>
        /// Gets the DanteDeviceDriver that has the deviceDriverId specified.
        /// </summary>
        /// <param name="deviceDriverId">The ID of the device to find.</param>
        /// <returns>The DanteDeviceDriver.</returns>
        public DanteDeviceDriver GetDeviceDriver(string deviceDriverId)
        {
            // Returns null when nothing matches; when several drivers share an ID, the first one
            // wins.
            return AllDevices.FirstOrDefault(driver => string.Equals(driver.DeviceId, deviceDriverId));
        }
    }
}
