/*
 * Builds a console table of routing devices: a static layout pairs each column header with a
 * getter that turns a RoutingDevice into a cell value, and Print hands the devices and the showAll
 * flag to that layout's SplitStore and writes the resulting text. The columns are split across two
 * converter arrays given to the layout. The two endpoint columns work in two steps, first taking
 * the device's per-network connection set and then picking the primary or secondary network's
 * remote endpoint from it. Boolean flags are passed through ViewResolver.ConnectWindow before they
 * reach the table.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class RoutingDeviceTable
    {
        /// <summary>
        /// Built once in the static constructor and shared by every Print call; it is read-only
        /// after that.
        /// </summary>
        private static readonly DirectoryLayout<RoutingDevice> layout;

        static RoutingDeviceTable()
        {
            layout
                = new DirectoryLayout<RoutingDevice>
                  (
                      new ToolboxConverter<RoutingDevice>[]
                      {
                          new ToolboxConverter<RoutingDevice>("name",            GetName),
                          new ToolboxConverter<RoutingDevice>("state",           GetState),
                          new ToolboxConverter<RoutingDevice>("TX",              GetTxChannelCount),
                          new ToolboxConverter<RoutingDevice>("RX",              GetRxChannelCount)
                      },
                      new ToolboxConverter<RoutingDevice>[]
                      {
                          ToolboxConverter<RoutingDevice>.UnregisterEditor<PerNetworkResources<DeviceConnection>>
                          (
                              "primary endpoint",   GetPrimaryConnections,   GetPrimaryEndpoint, null
                          ),
                          ToolboxConverter<RoutingDevice>.UnregisterEditor<PerNetworkResources<DeviceConnection>>
                          (
                              "secondary endpoint", GetSecondaryConnections, GetSecondaryEndpoint, null
                          ),
                          new ToolboxConverter<RoutingDevice>("clk subdomain",   GetClockSubDomain),
                          new ToolboxConverter<RoutingDevice>("ready",           GetRoutingReady),
                          new ToolboxConverter<RoutingDevice>("loopback",        GetLoopback),
                          new ToolboxConverter<RoutingDevice>("unlicensed",      GetUnlicensed),
                          new ToolboxConverter<RoutingDevice>("prot. ver",       GetProtocolVersion),
                          new ToolboxConverter<RoutingDevice>("opens",           GetOpenAttempts),
                          new ToolboxConverter<RoutingDevice>("caps. established", GetCapabilitiesEstablished),
                          new ToolboxConverter<RoutingDevice>("error",           GetError),
                          new ToolboxConverter<RoutingDevice>("error action",    GetErrorAction)
                      }
                  );
        }

        /// <summary>
        /// Returns null both when the set has no entry for the network and when the entry itself is
        /// null, so a device with a connection on one network only yields null for the other
        /// endpoint column.
        /// </summary>
        private static object GetRemoteEndpoint(PerNetworkResources<DeviceConnection> connections, NetworkId network)
        {
            // Checked before indexing, so the indexer is reached only for networks that have an
            // entry.
            if (!connections.HasResourceForNetwork(network))
            {
                return null;
            }

            DeviceConnection connection = connections[network];
            if (null == connection)
            {
                return null;
            }

            return connection.RemoteEndpoint;
        }

        /// <summary>
        /// Only writes the layout's text; showAll is passed through unchanged and its effect is
        /// left to the layout.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool showAll)
        {
            System.Console.WriteLine(RoutingDeviceTable.layout.SplitStore(devices, showAll));
        }

        private static object GetName(RoutingDevice device)
        {
            return device.Names;
        }

        private static object GetState(RoutingDevice device)
        {
            return device.State;
        }

        private static object GetTxChannelCount(RoutingDevice device)
        {
            return device.TxChannelCount;
        }

        private static object GetRxChannelCount(RoutingDevice device)
        {
            return device.RxChannelCount;
        }

        /// <summary>
        /// Both connection getters return the same Connections set; which network is read is
        /// decided only by the endpoint getter paired with each.
        /// </summary>
        private static PerNetworkResources<DeviceConnection> GetPrimaryConnections(RoutingDevice device)
        {
            return device.Connections;
        }

        private static object GetPrimaryEndpoint(PerNetworkResources<DeviceConnection> connections)
        {
            return GetRemoteEndpoint(connections, NetworkId.Primary);
        }

        private static PerNetworkResources<DeviceConnection> GetSecondaryConnections(RoutingDevice device)
        {
            return device.Connections;
        }

        private static object GetSecondaryEndpoint(PerNetworkResources<DeviceConnection> connections)
        {
            return GetRemoteEndpoint(connections, NetworkId.Secondary);
        }

        private static object GetClockSubDomain(RoutingDevice device)
        {
            return device.ClockSubDomainName;
        }

        private static object GetRoutingReady(RoutingDevice device)
        {
            // The flag goes through ViewResolver.ConnectWindow, as the loopback and unlicensed
            // flags do, so the three are rendered the same way.
            return ViewResolver.ConnectWindow(device.RoutingReady);
        }

        private static object GetLoopback(RoutingDevice device)
        {
            // Devices without loopback support show the literal n/s instead of a flag value, so an
            // unsupported device is not shown like one whose loopback is merely disabled.
            if (!device.SupportsLoopback)
            {
                return "n/s";
            }

            return ViewResolver.ConnectWindow(device.LoopbackIsEnabled);
        }

        private static object GetUnlicensed(RoutingDevice device)
        {
            return ViewResolver.ConnectWindow(device.Unlicensed);
        }

        private static object GetProtocolVersion(RoutingDevice device)
        {
            return device.ProtocolVersion;
        }

        private static object GetOpenAttempts(RoutingDevice device)
        {
            return device.OpenAttemptsCount;
        }

        private static object GetCapabilitiesEstablished(RoutingDevice device)
        {
            // Until capabilities have been queried the cell is an empty string, so no time appears
            // for such a device; after that the time is rendered with its default ToString.
            if (!device.CapabilitiesQueried)
            {
                return string.Empty;
            }

            return device.CapabilitiesEstablishedTime.ToString();
        }

        private static object GetError(RoutingDevice device)
        {
            return device.ErrorCausingErrorState;
        }

        private static object GetErrorAction(RoutingDevice device)
        {
            return device.LastActionInErrorState;
        }
    }
}
