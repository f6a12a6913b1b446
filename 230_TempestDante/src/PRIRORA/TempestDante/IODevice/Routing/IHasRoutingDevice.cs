using System;

using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    public interface IHasRoutingDevice
    {
        /// <summary>
        /// Can be replaced at run time; subscribe to RoutingDeviceChanged to see the new value.
        /// </summary>
        RoutingDevice RoutingDevice
        {
            get;
        }

        /// <summary>
        /// Raised after <see cref="RoutingDevice"/> has been changed.
        /// </summary>
        event EventHandler RoutingDeviceChanged;
    }
}
