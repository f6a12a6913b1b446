/*
 * Adapts the singleton Blacklight detection announcer to the generic connected-device monitor.
 * Each DetectedDeviceChanged with non-null arguments is reissued as a ConnectedDeviceChanged
 * carrying the port index and MAC address. The subscription is made in the constructor and never
 * removed, so the announcer keeps a reference to every instance created.
 */
using PRIRORA.Blacklight;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public class BlacklightBridgeConnectedDeviceDetectionMonitor : ConnectedDeviceDetectionMonitor
    {
        public BlacklightBridgeConnectedDeviceDetectionMonitor()
        {
            BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged += OnDetectedDeviceChanged;
        }

        private void OnDetectedDeviceChanged(object sender, BlacklightDeviceSpecificationEventArgs e)
        {
            // Null arguments are dropped silently, so no connected-device event is raised for
            // them.
            if (e == null)
            {
                return;
            }

            OnConnectedDeviceChanged(new ConnectedDeviceEventArgs(e.BlacklightDeviceSpecification.BlacklightPortIndex, e.BlacklightDeviceSpecification.MacAddress));
        }
    }
}
