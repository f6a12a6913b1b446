/*
 * Declares the callbacks a network-activity handler receives: a node being detected, modified or
 * removed, and a device's network status changing, which passes both the device and its new
 * status.
 */
namespace PRIRORA.TempestDante
{
    using PRIRORA.DanteDotNet;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using DeviceNetworkStatus = DanteDotNet.Browsing.DeviceNetworkStatus;

    public interface IHandlesNetworkActivity
    {
        void ProcessNodeDetected(SolteRen.Browsing.NetworkNode node);

        void ProcessNodeModified(SolteRen.Browsing.NetworkNode node);

        void ProcessNodeRemoved(SolteRen.Browsing.NetworkNode node);

        void ProcessDeviceNetworkStatusChanged(SolteRen.Browsing.Device device, DeviceNetworkStatus deviceNetworkStatus);
    }
}
