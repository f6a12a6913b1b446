/*
 * Declares two SdpDevice operations: adding it into routing, and updating its routing data with a
 * NodeNetworkStatus.
 */
using PRIRORA.DanteDotNet.Browsing;

namespace PRIRORA.TempestDante.IODevice
{
    public interface IIntegratesSdpDevicesIntoRouting
    {
        void IntegrateIntoRouting(SdpDevice sdpDevice);

        void UpdateRoutingData(SdpDevice sdpDevice, NodeNetworkStatus nodeNetworkStatus);
    }
}
