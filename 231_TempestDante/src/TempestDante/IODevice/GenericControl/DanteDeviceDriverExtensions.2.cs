/*
 * Builds one string for each network connection of a Dante device driver. The string is the remote
 * interface IP address when the driver is online and that interface is up, and an empty string
 * otherwise. Connections come from the values of the NetworkConnections map, and one of two
 * selectors turns each into a string.
 */
namespace TempestDante.IODevice.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.DanteDotNet;
    using PRIRORA.TempestDante.IODevice;

    internal static class DanteDeviceDriverExtensions
    {
        #region Public Methods and Operators

        public static List<string> AllocateTemplate(this DanteDeviceDriver deviceDriver)
        {
            // The online check runs once, before enumeration. List order follows the dictionary's
            // enumeration of NetworkConnections, and an empty map gives an empty list.
            return
                Enumerable.Select(
                    Enumerable.Select(deviceDriver.NetworkConnections, GetConnection),
                    deviceDriver.IsOnline
                        ? new Func<DeviceConnection, string>(GetInterfaceAddress)
                        : new Func<DeviceConnection, string>(GetEmptyAddress)).ToList();
        }

        #endregion

        #region Methods

        private static string GetInterfaceAddress(DeviceConnection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            // A null connection and an interface that is not up both give an empty string, so the
            // list keeps one entry for each connection.
            var interfaceStatus = connection.RemoteInterfaceStatus;
            return interfaceStatus.IsUp ? interfaceStatus.IpAddress.ToString() : string.Empty;
        }

        private static string GetEmptyAddress(DeviceConnection connection)
        {
            return string.Empty;
        }

        private static DeviceConnection GetConnection(KeyValuePair<NetworkId, DeviceConnection> pair)
        {
            return pair.Value;
        }

        #endregion
    }
}
