/*
 * Adds a Connect command group under the console's Connectivity group for choosing which
 * AudioServer this process talks to. Its commands list the discovered servers, connect by list
 * index or by IP address, and disconnect. Each choice is applied by setting, clearing or emptying
 * the machine address that NetworkConnectionManager holds for this process's AudioServer component
 * type.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerService;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class PackageTree
    {
        public PackageTree()
        {
            PublishConsoleCommands();
        }

        void PublishConsoleCommands()
        {
            var conCmd = new SymbolScope("Connect",
                                          "Connect and disconnect from the terminal!");

            conCmd.HideMethod(new TeltanexScope("Servers",
                                                "Show discovered AudioServers.",
                                                ShowServers));
            conCmd.HideMethod(new TeltanexScope("ConnectIndex",
                                                "<index> Connect to AudioServer by index",
                                                ConnectByIndex, new ComponentCollection("index", "Server index")));
            conCmd.HideMethod(new TeltanexScope("ConnectIP",
                                                "<ip address> Connect to AudioServer by IP address",
                                                ConnectByIpAddress, new ComponentCollection("ipAddress", "Server IP Address")));
            conCmd.HideMethod(new TeltanexScope("Disconnect",
                                                "Disconnect from the AudioServer",
                                                Disconnect));

            Singleton<DriveSerializer>
                .Instance
                .NavigateReferenceAndTestStream("Connectivity")
                .HideMethod(
                    conCmd);
        }

        /// <summary>
        /// Queries the network database on each call for all IAssignerService endpoints of our
        /// AudioServer type. ToList fixes one snapshot per call, so an index printed by Servers
        /// points to the same endpoint in ConnectIndex only if the database has not changed in
        /// between.
        /// </summary>
        System.Collections.Generic.IEnumerable<Uri> GetServerEndpoints()
        {
            return NetworkDatabase
               .Instance.GetAllEndpointsOfTypeForComponent(
                    typeof(IAssignerService),
                    ConnectionUtilities.MyAudioServerType()).ToList();
        }

        void ShowServers()
        {
            Console.WriteLine("Current discovered AudioServer endpoints:");
            // Indexes start at zero, the same base ElementAtOrDefault uses in ConnectByIndex.
            int index = 0;
            foreach (var serverEndpoint in GetServerEndpoints())
            {
                Console.WriteLine("{0}) {1}", index++, serverEndpoint);
            }
        }

        void ConnectByIndex(IconDesigner command)
        {
            int assignerIndex;
            command.DisconnectDialog("index", out assignerIndex);

            // ElementAtOrDefault returns null for an index outside the list, including a negative
            // one. Example: index 5 with three endpoints gives null, which leads to the bad index
            // message.
            var endpoint = GetServerEndpoints().ElementAtOrDefault(assignerIndex);

            if (endpoint != null)
            {
                Console.WriteLine("Trying to connect AudioServer with URI {0}...", endpoint.AbsoluteUri);

                // Only a net.tcp endpoint carries a remote host to use, and that host becomes the
                // AudioServer machine. Any other scheme clears the setting, which the message
                // describes as using the local AudioServer.
                if (endpoint.Scheme == Uri.UriSchemeNetTcp)
                {
                    Console.WriteLine("Is a TCP endpoint with IP address {0}", endpoint.Host);
                    NetworkConnectionManager
                       .Instance
                       .SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), endpoint.Host);
                }
                else
                {
                    Console.WriteLine("Is not a TCP endpoint so use the local AudioServer.");
                    NetworkConnectionManager
                       .Instance
                       .ClearMachineIpAddressForComponentType(
                            ConnectionUtilities.MyAudioServerType());
                }
            }
            else
            {
                Console.WriteLine("Bad server index. Bad.");
            }
        }

        void ConnectByIpAddress(IconDesigner command)
        {
            string ipAddress;
            // The address is passed on exactly as typed, with no parsing or check here.
            command.QuoteOptions("ipAddress", out ipAddress);

            Console.WriteLine("Trying to connect to AudioServer with IP address {0}", ipAddress);

            NetworkConnectionManager
              .Instance.SetMachineIpAddressForComponentType(
                    ConnectionUtilities.MyAudioServerType(),
                    ipAddress);
        }

        /// <summary>
        /// Sets no machine at all, unlike ClearMachineIpAddressForComponentType, which
        /// ConnectByIndex uses for the local server.
        /// </summary>
        void Disconnect()
        {
            Console.WriteLine("Setting AudioServer to have no machine...");
            NetworkConnectionManager
               .Instance.SetNoMachineMachineForComponentType(
                    ConnectionUtilities.MyAudioServerType());
        }
    }
}
