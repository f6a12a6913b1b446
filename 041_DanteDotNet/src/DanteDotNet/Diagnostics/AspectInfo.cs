/*
 * Provides a console command, shared through MEF as one instance, that lists, adds and removes
 * devices on the keep-alive server of the ConMon client. The constructor takes the server from the
 * client provider at once or, when no client exists yet, subscribes to the provider's availability
 * event and takes it then. AddToLevel registers a KeepAlive command, and ExecuteKeepAlive turns
 * its optional device name and add/remove switches into one action on the shared keepaliveServer
 * field, printing the result to the console.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using ConMon;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// Command used to interact with the ConMon Keep-Alive Server.
    /// </summary>
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AspectInfo
        : ICommand
    {
        /// <summary>
        /// The argument names serve both when declaring the arguments in AddToLevel and when
        /// reading them in ExecuteKeepAlive, so both sides stay in step through these constants.
        /// </summary>
        private const string CmdDescription = "Interact with the keep-alive server of the primary ConMon client.";
        private const string DeviceNameArg = "deviceName";
        private const string AddDeviceArg = "addDevice";
        private const string RemoveDeviceArg = "removeDevice";
        /// <summary>
        /// Stays null until a client has been read, either in the constructor or on the
        /// availability event; ExecuteKeepAlive checks for null before any action uses it.
        /// </summary>
        private KeepaliveServer keepaliveServer;

        /// <summary>
        /// Required for MEF.
        /// </summary>
        private AspectInfo()
        {
            Client client = ConMonClientProvider.Instance.Client;
            // A null client means none is available yet, so the server is fetched later in
            // OnClientAvailable instead of now.
            if (client == null)
            {
                // Client not available so far; Wait.
                ConMonClientProvider.Instance.ClientAvailable += OnClientAvailable;
            }
            else
            {
                // Client available: Use directly.
                ReadClient(client);
            }
        }

        /// <summary>
        /// Reads in stuff needed from the specified ConMon client.
        /// </summary>
        /// <param name="updatedClient"></param>
        private void ReadClient(Client updatedClient)
        {
            keepaliveServer = updatedClient.KeepaliveServer;
        }

        /// <summary>
        /// Called when a new currently active ConMon client instance is available.
        /// </summary>
        /// <param name="sender">
        /// ConMonClientHost instance.
        /// </param>
        /// <param name="e"></param>
        private void OnClientAvailable(object sender, EventArgs e)
        {
            // The sender is cast to IProvidesConMonClient to reach its client; each time the event
            // fires, the field is overwritten with that client's keep-alive server.
            ReadClient(((IProvidesConMonClient)sender).Client);
        }

        /// <summary>
        /// Registers commands to the specified level.
        /// </summary>
        /// <param name="level"></param>
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(
                        new Cmd(
                            "KeepAlive", CmdDescription,
                            ExecuteKeepAlive,
                            new OptionalArgument(DeviceNameArg, "Name of a device to filter by or configure."),
                            new SwitchArgument(
                                'a', AddDeviceArg, "Add a specific device to keep-alive."),
                            new SwitchArgument(
                                'r', RemoveDeviceArg, "Remove a specific device from keep-alive.")));
        }

        private void ExecuteKeepAlive(UserArgumentValues args)
        {
            if (keepaliveServer == null)
            {
                Console.WriteLine("KeepaliveServer is not available in current environment.");
                return;
            }

            string v;
            // Without a device name the switches are not looked at, so the add or remove switch
            // given alone just lists every device.
            if (args.GetValueForArgument(DeviceNameArg, out v) == false) // /deviceName
            {
                // No device name was specified.
                ListDevices(null);
                return;
            }

            // Add is checked before remove, so when both switches are given only the add is
            // performed.
            if (args.ArgumentIsPresent(AddDeviceArg)) // /addDevice
            {
                AddDevice(v);
                return;
            }

            if (args.ArgumentIsPresent(RemoveDeviceArg)) // /removeDevice
            {
                RemoveDevice(v);
                return;
            }

            // A name with neither switch acts as a filter for the listing.
            ListDevices(v);
        }

        private void AddDevice(string deviceName)
        {
            // Checking first means a device already monitored gets a message instead of a second
            // StartMonitoringDevice call.
            if (keepaliveServer.IsMonitoringDevice(deviceName))
            {
                Console.WriteLine("Keep-alive is already being performed for \"{0}\".", deviceName);
                return;
            }

            Console.WriteLine(
                "{0} \"{1}\" to keep-alive.",
                keepaliveServer.StartMonitoringDevice(deviceName) ? "Successfully added" : "Failed to add",
                deviceName);
        }

        private void RemoveDevice(string deviceName)
        {
            if (keepaliveServer.IsMonitoringDevice(deviceName) == false)
            {
                Console.WriteLine("Keep-alive is not being performed for \"{0}\".", deviceName);
                return;
            }

            Console.WriteLine(
                "{0} \"{1}\" from keep-alive.",
                keepaliveServer.StopMonitoringDevice(deviceName) ? "Successfully removed" : "Failed to remove",
                deviceName);
        }

        private void ListDevices(string filter)
        {
            string[] deviceNames = keepaliveServer.DeviceNames;
            if (deviceNames.Length == 0)
            {
                Console.WriteLine("Not performing keep-alive for any devices.");
                return;
            }

            // The filter is a case-insensitive substring match because both sides are lowered, so
            // "mic" matches "StageMic-2".
            if (string.IsNullOrEmpty(filter) == false)
            {
                string lowerFilter = filter.ToLower();
                deviceNames = deviceNames
                    .Where(x => x.ToLower().Contains(lowerFilter))
                    .ToArray();
            }

            // Reached when devices exist but none matches the filter, which gets its own message
            // apart from the empty-server one above.
            if (deviceNames.Length == 0)
            {
                Console.WriteLine("Not performing keep-alive for any devices as specified.");
                return;
            }

            // Each remaining device becomes a row with its name and the network status that
            // GetDeviceStatus asks the server for.
            Console.WriteLine(
                new Tabulator<string>(
                        new ColumnDefinition<string>("name", deviceName => deviceName),
                        new ColumnDefinition<string>("status", GetDeviceStatus))
                    .Tabulate(deviceNames));
        }

        private object GetDeviceStatus(string deviceName)
        {
            return keepaliveServer.GetDeviceNetworkStatus(deviceName);
        }
    }
}
