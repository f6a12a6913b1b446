/*
 * Converts an offline device configuration into an OfflineDevice value. The classification comes
 * from the configuration's device link contract, and the capabilities and host ID come from its
 * linked device, with fallback values when either is absent.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Service
{
    public static class SpecifiesOfflineDeviceExtensions
    {
        public static OfflineDevice BuildOfflineDevice(this ISpecifiesOfflineDevice offlineDeviceSpecifier)
        {
            return new OfflineDevice(
                uid:offlineDeviceSpecifier.Uid, 
                classification:GetClassification(offlineDeviceSpecifier),
                capabilities:GetCapabilities(offlineDeviceSpecifier),
	            deviceHostId:GetHostId(offlineDeviceSpecifier),
                isLinked:offlineDeviceSpecifier.IsNetworked,
                hasEverLinked:offlineDeviceSpecifier.WasEverNetworked);
        }

        private static Classification GetClassification(ISpecifiesOfflineDevice offlineDeviceSpecifier)
        {
            var deviceLink = offlineDeviceSpecifier.DeviceLink;
            // With no device link this yields Classification.None rather than null.
            return deviceLink != null ? new Classification(deviceLink.Contract.DeviceClassification.Name, false) : Classification.None;
        }

        public static Capabilities GetCapabilities(ISpecifiesOfflineDevice offlineDeviceSpecifier)
        {
            // This is null when no device is linked, so the OfflineDevice then carries no
            // capabilities.
            return offlineDeviceSpecifier.LinkedDevice?.Capabilities;
        }

        private static HostID GetHostId(ISpecifiesOfflineDevice offlineDeviceSpecifier)
        {
            var linkedDevice = offlineDeviceSpecifier.LinkedDevice;
            // Unlinked configurations report HostID.Default instead of null.
            return linkedDevice != null ? linkedDevice.NetHost.Address.HostID : HostID.Default;
        }
    }
}
