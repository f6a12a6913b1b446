/*
 * Registers a "Connect" console namespace inside the "Connectivity" namespace, with commands that
 * list AudioServer endpoints and choose or clear the machine used for the AudioServer component
 * type. Registration runs in the constructor, so each instance adds its commands once. Listing and
 * connecting by index both query the network database afresh, so an index shown by Servers only
 * selects the same endpoint while the endpoint set and its order stay the same. Connecting stores
 * a host in the network connection manager, non-TCP endpoints clear it, and Disconnect sets no
 * machine.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class AudioServerConnector
    {
        public AudioServerConnector()
        {
            this.CreateConsoleCommand();
        }

        // A console command that does stuff.
        private void CreateConsoleCommand()
        {
            // Create the console command
            var connectCommand = new NamespaceDescriptor("Connect", "Connect and disconnect from the terminal!");
            connectCommand.AddContent(new CommandDescriptor("Servers", "Show discovered AudioServers.", this.DisplayDiscoveredAudioServers));
            connectCommand.AddContent(new CommandDescriptor("ConnectIndex", "<index> Connect to AudioServer by index", this.ConnectByIndex, new ParameterDescriptor("index", "Server index")));
            connectCommand.AddContent(new CommandDescriptor("ConnectIP", "<ip address> Connect to AudioServer by IP address", this.ConnectByIp, new ParameterDescriptor("ipAddress", "Server IP Address")));
            connectCommand.AddContent(new CommandDescriptor("Disconnect", "Disconnect from the AudioServer", this.DisconnectFromAudioServer));

            // Now add the command into the console
            Singleton<COLLineInterpreter>.Instance.GetNamespace("Connectivity", null).AddContent(connectCommand);
        }

        private System.Collections.Generic.IEnumerable<Uri> DiscoverUris()
        {
            // ToList takes a snapshot of the matching endpoints at the time of the call, so each
            // command works on one fixed list.
            return NetworkDatabase.Instance.GetAllEndpointsOfTypeForComponent(typeof(PRIRORA.AssignerService.IAssignerService), ConnectionUtilities.MyAudioServerType()).ToList();
        }

        // Static function for a console command to run
        private void DisplayDiscoveredAudioServers()
        {
            Console.WriteLine("Current discovered AudioServer endpoints:");

            // Numbering starts at zero to match the ElementAtOrDefault lookup in ConnectByIndex,
            // so an endpoint printed as "2)" is the one chosen by ConnectIndex 2.
            var count = 0;
            foreach (var NextEndpoint in this.DiscoverUris())
            {
                Console.WriteLine("{0}) {1}", count++, NextEndpoint);
            }
        }

        private void ConnectByIndex(DriveInfo command)
        {
            int value;
            // A missing or invalid index yields null and is reported as a bad index.
            bool parsed = command.GetIntParameter("index", out value);
            // ElementAtOrDefault gives null for an index that is negative or past the end, so both
            // cases reach the bad-index message.
            Uri uri = parsed ? this.DiscoverUris().ElementAtOrDefault(value) : null;
            if (uri != null)
            {
                // Found a endpoint
                Console.WriteLine("Trying to connect AudioServer with URI {0}...", uri.AbsoluteUri);
                // Only net.tcp URIs are taken to name a remote machine; any other scheme falls
                // back to the local AudioServer.
                if (uri.Scheme == Uri.UriSchemeNetTcp)
                {
                    // Only connect if TCP
                    Console.WriteLine("Is a TCP endpoint with IP address {0}", uri.Host);

                    // Only the host part is stored, so the port and path of the endpoint URI are
                    // dropped.
                    NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), uri.Host);
                }
                else
                {
                    Console.WriteLine("Is not a TCP endpoint so use the local AudioServer.");
                    NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType());
                }
            }
            else
                Console.WriteLine("Bad server index. Bad.");
        }

        private void ConnectByIp(DriveInfo command)
        {
            string value;
            command.GetStringParameter("ipAddress", out value);
            Console.WriteLine("Trying to connect to AudioServer with IP address {0}", value);
            NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), value);
        }

        private void DisconnectFromAudioServer()
        {
            Console.WriteLine("Setting AudioServer to have no machine...");
            NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
        }
    }
}
