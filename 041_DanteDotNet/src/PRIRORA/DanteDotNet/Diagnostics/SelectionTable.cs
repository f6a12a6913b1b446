/*
 * Adds a "KeepAlive" command that lists, adds or removes devices on the keep-alive server of the
 * ConMon client. Composition shares a single instance. The constructor attaches to the client at
 * once if it already exists; otherwise it waits for the provider's ClientAvailable event. Until
 * then keepaliveServer stays null and the command only prints that the server is unavailable.
 * Handling picks one action from the arguments: listing all, adding, removing, or listing those
 * matching a name.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    internal sealed class SelectionTable : ICommand
    {
        /// <summary>
        /// Either attaches now or subscribes for later, so the server reference is set at most once
        /// per path.
        /// </summary>
        private SelectionTable()
        {
            var conMonClient = ConMonClientProvider.Instance.Client;
            if (conMonClient != null)
            {
                AttachClient(conMonClient);
            }
            else
            {
                ConMonClientProvider.Instance.ClientAvailable += OnClientAvailable;
            }
        }

        #region Private Methods
        /// <summary>
        /// Null until a client is attached; every handler path checks it first in HandleKeepAlive.
        /// </summary>
        private KeepaliveServer keepaliveServer;
        private void AttachClient(ConMon.Client client)
        {
            this.keepaliveServer = client.KeepaliveServer;
        }
        /// <summary>
        /// The sender must be a client provider; any other sender type makes the cast throw.
        /// </summary>
        private void OnClientAvailable(object sender, EventArgs e)
        {
            this.AttachClient(((IProvidesConMonClient)sender).Client);
        }
        #endregion

        #region ICommand implementation
        const string CommandDescription = "Interact with the keep-alive server of the primary ConMon client.";
        const string DeviceNameArgument = "deviceName";
        const string AddDeviceArgument = "addDevice";
        const string RemoveDeviceArgument = "removeDevice";
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(
                "KeepAlive",
                CommandDescription,
                HandleKeepAlive,
                new OptionalArgument(DeviceNameArgument, "Name of a device to filter by or configure."),
                new SwitchArgument('a', AddDeviceArgument, "Add a specific device to keep-alive."),
                new SwitchArgument('r', RemoveDeviceArgument, "Remove a specific device from keep-alive."))
            );
        }

        /// <summary>
        /// Without a device name, all devices are listed, even if -a or -r is given. When both
        /// switches are present, add is checked first and wins. A name with no switch lists only
        /// the matching devices.
        /// </summary>
        private void HandleKeepAlive(UserArgumentValues args)
        {
            if (keepaliveServer == null)
            {
                Console.WriteLine("KeepaliveServer is not available in current environment.");
                return;
            }
            string name;
            if (!args.GetValueForArgument(DeviceNameArgument, out name))
            {
                ListDevices(null);
                return;
            }
            if (args.ArgumentIsPresent(AddDeviceArgument))
            {
                AddDevice(name);
                return;
            }
            if (args.ArgumentIsPresent(RemoveDeviceArgument))
            {
                RemoveDevice(name);
                return;
            }

            ListDevices(name);
        }
        /// <summary>
        /// Checks monitoring state first so a duplicate add is reported instead of attempted; the
        /// start result decides which message is printed.
        /// </summary>
        private void AddDevice(string deviceName)
        {
            if (keepaliveServer.IsMonitoringDevice(deviceName))
            {
                Console.WriteLine($"Keep-alive is already being performed for \"{deviceName}\".");
            }
            else
            {
                bool isAdded = keepaliveServer.StartMonitoringDevice(deviceName);
                Console.WriteLine($"{(isAdded ? "Successfully added" : "Failed to add")} \"{deviceName}\" to keep-alive.");
            }
        }
        /// <summary>
        /// Mirrors AddDevice: an unmonitored name is reported, otherwise the stop result chooses
        /// the message.
        /// </summary>
        private void RemoveDevice(string deviceName)
        {
            if (!keepaliveServer.IsMonitoringDevice(deviceName))
            {
                Console.WriteLine($"Keep-alive is not being performed for \"{deviceName}\".");
            }
            else
            {

                bool isRemoved = keepaliveServer.StopMonitoringDevice(deviceName);
                Console.WriteLine($"{(isRemoved ? "Successfully removed" : "Failed to remove")} \"{deviceName}\" from keep-alive.");
            }
        }
        /// <summary>
        /// The two empty messages tell apart "no devices at all" and "none match the filter". A
        /// null or empty filter keeps every name.
        /// </summary>
        private void ListDevices(string nameFilter)
        {
            var names = keepaliveServer.DeviceNames;
            if (names.Length == 0)
            {
                Console.WriteLine("Not performing keep-alive for any devices.");
                return;
            }
            if (!string.IsNullOrEmpty(nameFilter))
            {
                // specific device
                string lowerFilter = nameFilter.ToLower();
                // Case-insensitive substring match; for example the filter "amp" keeps
                // "StageAMP-2" and "Amp1" but drops "Mixer".
                names = names.Where(deviceName => deviceName.ToLower().Contains(lowerFilter)).ToArray();
            }
            if (names.Length == 0)
            {
                Console.WriteLine("Not performing keep-alive for any devices as specified.");
                return;
            }

            // Built on each call because the status column is bound to this instance's
            // GetDeviceStatus.
            var tabulator = new Tabulator<string>(
                new ColumnDefinition<string>("name", deviceName => deviceName),
                new ColumnDefinition<string>("status", this.GetDeviceStatus)
            );
            Console.WriteLine(tabulator.Tabulate(names, false));
        }
        /// <summary>
        /// Queries the server for each row, so the status shown is read at print time.
        /// </summary>
        private object GetDeviceStatus(string deviceName)
        {
            return keepaliveServer.GetDeviceNetworkStatus(deviceName);
        }
        #endregion
    }
}
