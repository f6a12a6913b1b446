using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Terminal commands to change the AudioServer connection
    /// </summary>
    public class TerminalConnectivity
    {
        public TerminalConnectivity()
        {
            RegisterCommands();
        }
        private void RegisterCommands()
        {
            CmdLevel cmdLevel = new CmdLevel("Connect", "Connect and disconnect from the terminal!");

            cmdLevel.AddCmd(new Cmd("Servers", "Show discovered AudioServers.", ShowServers));
            cmdLevel.AddCmd(new Cmd("ConnectIndex", "<index> Connect to AudioServer by index", ConnectByIndex,
                new MandatoryArgument("index", "Server index")
                ));
            cmdLevel.AddCmd(new Cmd("ConnectIP", "<ip address> Connect to AudioServer by IP address", ConnectByIpAddress,
                new MandatoryArgument("ipAddress", "Server IP Address")
                ));
            cmdLevel.AddCmd(new Cmd("Disconnect", "Disconnect from the AudioServer", Disconnect));

            Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", null).AddCmd(cmdLevel);
        }

        private IEnumerable<Uri> GetServerEndpoints()
        {
            return NetworkDatabase.Instance.GetAllEndpointsOfTypeForComponent(typeof(IAssignerService), ConnectionUtilities.MyAudioServerType()).ToList();
        }

        private void ShowServers()
        {
            Console.WriteLine("Current discovered AudioServer endpoints:");
            int num = 0;
            foreach (Uri uri in GetServerEndpoints())
                Console.WriteLine("{0}) {1}", num++, uri);
        }

        private void ConnectByIndex(UserArgumentValues values)
        {
            // The return value is not checked, so a value that fails to parse is used as whatever
            // num holds. An index outside the list gives a null URI, which is reported as a bad
            // index.
            values.GetInt32ValueForArgument("index", out int num);
            Uri uri = GetServerEndpoints().ElementAtOrDefault(num);
            if (uri != null)
            {
                Console.WriteLine("Trying to connect AudioServer with URI {0}...", uri.AbsoluteUri);
                // Only net.tcp endpoints carry a usable host address. Any other scheme clears the
                // override so the local AudioServer is used.
                if (uri.Scheme == Uri.UriSchemeNetTcp)
                {
                    Console.WriteLine("Is a TCP endpoint with IP address {0}", uri.Host);
                    // The meter data manager is always pointed at the same machine as the
                    // AudioServer, so the two stay together.
                    NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), uri.Host);
                    NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyMeterDataManagerType(), uri.Host);
                }
                else
                {
                    Console.WriteLine("Is not a TCP endpoint so use the local AudioServer.");
                    NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType());
                    NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyMeterDataManagerType());
                }
            }
            else
                Console.WriteLine("Bad server index. Bad.");
        }

        private void ConnectByIpAddress(UserArgumentValues values)
        {
            values.GetValueForArgument("ipAddress", out string ipAddress);
            Console.WriteLine("Trying to connect to AudioServer with IP address {0}", ipAddress);
            // The address is passed on as typed, without any check that it is a valid IP address.
            NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType(), ipAddress);
            NetworkConnectionManager.Instance.SetMachineIpAddressForComponentType(ConnectionUtilities.MyMeterDataManagerType(), ipAddress);
        }

        private void Disconnect()
        {
            Console.WriteLine("Setting AudioServer to have no machine...");
            NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
            NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyMeterDataManagerType());
        }
    }
}
