/*
 * Exposes per-network DeviceConnection resources and a change event. Consumers can read
 * NetworkConnections again after the event fires to get the updated set.
 */
using System;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    public interface IHasNetworkInterfaces
    {
        PerNetworkResources<DeviceConnection> NetworkConnections
        {
            get;
        }

        /// <summary>
        /// Raised after <see cref="NetworkConnections"/> has been changed.
        /// </summary>
        event EventHandler NetworkConnectionsChanged;
    }
}
