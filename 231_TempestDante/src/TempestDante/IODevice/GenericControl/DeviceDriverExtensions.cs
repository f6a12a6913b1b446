/*
 * Builds one string per network connection of a Dante device driver, in the order
 * NetworkConnections enumerates them. Each entry is the remote IP address text, or empty when
 * FreeGroupAndTestStream is false, the connection is null or its remote interface is down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl {
    static class DeviceDriverExtensions {
        public static List<string> JoinAspect(this DanteDeviceDriver driver) {
            Func<DeviceConnection, string> addressOf;
            
            // The cast throws InvalidCastException when the driver is not a
            // ContextLayoutRegistryTree.
            if (((ContextLayoutRegistryTree)driver).FreeGroupAndTestStream) {
                addressOf = GetRemoteAddress;
            } else {
                addressOf = GetNoAddress;
            }

            PerNetworkResources<DeviceConnection> connections = driver.NetworkConnections;
            // With two networks where only the first remote interface is up, the result is that
            // address followed by an empty string.
            return connections.Select(GetConnection).Select(addressOf).ToList();
        }

        private static string GetRemoteAddress(DeviceConnection connection) {
            if (connection == null) return string.Empty;
            NetworkInterfaceStatus status = connection.RemoteInterfaceStatus;
            if (!status.IsUp) return string.Empty;
            return status.IpAddress.ToString();
        }

        private static string GetNoAddress(DeviceConnection connection) {
            return string.Empty;
        }

        private static DeviceConnection GetConnection(KeyValuePair<NetworkId, DeviceConnection> entry) {
            return entry.Value;
        }
    }
}
