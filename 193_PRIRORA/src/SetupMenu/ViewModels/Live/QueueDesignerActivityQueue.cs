/*
 * Decides whether a local device view model and a remote device view model describe the same
 * hardware. Both the classifications and the names must agree, and a missing value on either side
 * counts as no match.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.SolraLor.ViewModels.Remotes;

namespace SetupMenu.ViewModels.Live
{
    static class QueueDesignerActivityQueue
    {
        /// <summary>
        /// Classifications are checked first, so the name comparison runs only when they are equal.
        /// </summary>
        public static bool PublishDeployment(this DanteDeviceViewModel device, RemoteDeviceViewModel remoteDevice)
        {
            return ClassificationsMatch(device, remoteDevice) && NamesMatch(device, remoteDevice);
        }

        private static bool ClassificationsMatch(DanteDeviceViewModel device, RemoteDeviceViewModel remoteDevice)
        {
            var hardwareClassification = device.Classification;
            if (hardwareClassification == null)
                return false;

            var remoteHardwareClassification = remoteDevice.Classification;
            if (remoteHardwareClassification == null)
                return false;
            
            return hardwareClassification.Equals(remoteHardwareClassification);
        }

        private static bool NamesMatch(DanteDeviceViewModel device, RemoteDeviceViewModel remoteDevice)
        {
            var hardwareName = device.Name;
            if (hardwareName == null)
                return false;

            var remoteHardwareDomain = remoteDevice.DeviceDomain;
            if (remoteHardwareDomain == null)
                return false;

            // The local name's InputText is compared with the remote domain's Name using ordinal,
            // case-sensitive string equality.
            return hardwareName.InputText == remoteHardwareDomain.Name;
        }
    }
}
