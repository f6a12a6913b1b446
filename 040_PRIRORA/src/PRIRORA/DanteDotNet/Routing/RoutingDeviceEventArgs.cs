using System;

namespace PRIRORA.DanteDotNet.Routing
{
    public class RoutingDeviceEventArgs : EventArgs
    {
        public RoutingDeviceEventArgs(RoutingDevice routingDevice)
        {
            RoutingDevice = routingDevice;
        }

        public RoutingDevice RoutingDevice { get; }
    }
}
