/*
 * Maps each network connection of a Dante device driver to one IP address string, so the list has
 * one entry per connection, in the order NetworkConnections enumerates its pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
    static class DanteDeviceDriverExtensions
    {

        public static List<string> GetNetworkIpAddresses( this DanteDeviceDriver deviceDriver ) 
        {
            Func<DeviceConnection, string> selectIpAddress;

            // An offline driver still yields one empty string for each connection, not an empty
            // list; online, a null connection, missing status or interface that is not up also
            // gives an empty string.
            if (deviceDriver.IsOnline)
            {
                selectIpAddress = ip => ip != null && ip.RemoteInterfaceStatus != null && ip.RemoteInterfaceStatus.IsUp ? ip.RemoteInterfaceStatus.IpAddress.ToString() : string.Empty;
            }
            else
            {
                selectIpAddress = x => string.Empty;
            }

            return deviceDriver.NetworkConnections.Select(pair => pair.Value).Select(selectIpAddress).ToList();
        }

    } // class
}
