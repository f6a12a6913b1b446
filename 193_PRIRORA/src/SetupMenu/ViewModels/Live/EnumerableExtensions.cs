/*
 * Provides a test of whether a Dante device view model and a remote device view model describe the
 * same device. Both checks must pass: the classifications must be non-null and equal, and the
 * Dante name's input text must equal the remote device's domain name.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.NetworkTypes.IODevice;

namespace SetupMenu.ViewModels.Live
{
    internal static class EnumerableExtensions
    {
        public static bool DeviceMatches(this DanteDeviceViewModel dante, RemoteDeviceViewModel device)
        {
            return dante.DeviceClassificationMatches(device) && dante.DeviceNameMatches(device);
        }

        /// <summary>
        /// A null classification on either side gives false, never a match.
        /// </summary>
        private static bool DeviceClassificationMatches(this DanteDeviceViewModel dante, RemoteDeviceViewModel device)
        {
            var danteClassification = dante.Classification;
            if (danteClassification == null)
            {
                return false;
            }
            var deviceClassification = device.Classification;
            if (deviceClassification == null)
            {
                return false;
            }
            return danteClassification.Equals(deviceClassification);
        }

        /// <summary>
        /// A null name or domain gives false; otherwise the text is compared with ordinal string
        /// equality, so case counts.
        /// </summary>
        private static bool DeviceNameMatches(this DanteDeviceViewModel dante, RemoteDeviceViewModel device)
        {
            var deviceName = dante.Name;
            if (deviceName == null)
            {
                return false;
            }
            var domain = device.DeviceDomain;
            if (domain == null)
            {
                return false;
            }
            return deviceName.InputText == domain.Name;
        }
    }
}
