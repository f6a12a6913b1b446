using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Maintains a diagnostics <see cref="CmdLevel"/> for each hosted Dante device, adding it when the device
    /// is integrated and removing it when the device is removed.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
#pragma warning disable CS0436
    [PartCreationPolicy(CreationPolicy.Shared)]
#pragma warning restore CS0436
    sealed internal class DeviceDiagnosticsBootstrapComponent : ServerBootstrapComponent {
        #region Fields

        /// <summary>
        /// Receives every per-device command group built here, so the groups appear beneath its
        /// DevicesCmdLevel.
        /// </summary>
        readonly DeviceDiagnosticsCommands deviceDiagnosticsCommands;
        /// <summary>
        /// Keyed by the device's index on the host, so there is at most one command group per
        /// index. Guarded by locking on this dictionary itself, because the host's events may
        /// arrive on different threads.
        /// </summary>
        readonly Dictionary<int, CmdLevel> cmdLevelsByDeviceIndex = new Dictionary<int, CmdLevel>();

        #endregion

        #region Constructors

        /// <summary>
        /// MEF calls this when the shared instance is composed. The event handlers are attached at
        /// that point, so only devices integrated afterwards get command groups.
        /// </summary>
        [ImportingConstructor]
        DeviceDiagnosticsBootstrapComponent(DeviceDiagnosticsCommands diagnosticsCommands)
        {
            deviceDiagnosticsCommands = diagnosticsCommands;
            // The handlers below stay subscribed for as long as the host collection lives. This
            // shared component is never unsubscribed.
            DeviceCollection deviceCollection = DanteDevicesHost.Instance.HostedDevices;
            deviceCollection.HostedDeviceIntegrated+=
                OnHostedDeviceIntegrated;

            deviceCollection.RemovedDevice+=
                OnRemovedDevice;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// The command group name is the letter D followed by the index, formatted with the
        /// invariant culture so it is the same on every locale. For example, index 12 gives "D12".
        /// </summary>
        static string GetCmdLevelName(int deviceIndex)
        {
            return "D" + deviceIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        static string GetCmdLevelDescription(int deviceIndex)
        {
            return String.Format("Diagnostics for the device at index {0}.", deviceIndex);
        }

        /// <summary>
        /// Builds an empty command group named from the index. PopulateCmdLevel fills it.
        /// </summary>
        static CmdLevel BuildCmdLevel(int deviceIndex)
        {
            return new CmdLevel(GetCmdLevelName(deviceIndex), GetCmdLevelDescription(deviceIndex));
        }

        /// <summary>
        /// Attaches the device's commands to the group in a fixed order: the name commands first,
        /// then the serial-link group when the driver has one, and last the driver's own commands.
        /// </summary>
        static void PopulateCmdLevel(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

            // Add the common IDevice Commands
            // ReSharper disable UnusedVariable
            new IndexedDeviceNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
            // The command objects register themselves with cmdLevel in their constructors, so
            // nothing keeps the returned instances.
            new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
            // A SerialConnection sub-group is added only for drivers that implement the serial
            // diagnostics interface. Other drivers get no serial commands.
            if (deviceDriver is IHostsSerialConnectionDiagnostics serialConnectionHost)
            {
                SerialConnectionDiagnostics serialConnectionDiagnostics = new SerialConnectionDiagnostics(serialConnectionHost);
                cmdLevel.AddCmd(serialConnectionDiagnostics.CmdLevel);
            }
            // The driver adds its own commands last, after the common ones.
            deviceDriver.AddCommands(cmdLevel);
            // ReSharper restore UnusedVariable
                }

        #endregion

        /// <summary>
        /// A driver that is not a DanteDeviceDriver is ignored.
        /// </summary>
        void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                AddDeviceCommands(driver);
            }
        }

        /// <summary>
        /// As in OnHostedDeviceIntegrated, a non-Dante driver is ignored.
        /// </summary>
        void OnRemovedDevice(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                RemoveDeviceCommands(driver);
            }
        }

        #region Methods

        /// <summary>
        /// Returns false without changing anything when the index already has a group, so a
        /// repeated integration event does not add a duplicate. Returns true when a new group was
        /// added.
        /// </summary>
        public bool AddDeviceCommands(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver!= null);
            ushort deviceIndex = deviceDriver.IndexOnHost;

            // The existence check, the build and both insertions happen under one lock. This keeps
            // the dictionary and DevicesCmdLevel in step.
            lock (cmdLevelsByDeviceIndex)
            {
                if (cmdLevelsByDeviceIndex.ContainsKey(deviceIndex))
                    return false; // already there

                // Create, populate and add a CmdLevel for this Dante Device
                // keyed by the device index. We can then use the device index
                // to remove/update/swap the command later.
                CmdLevel cmdLevel = BuildCmdLevel(deviceIndex);
                // The group is fully populated before it is published, so users never see a
                // half-built group.
                PopulateCmdLevel(cmdLevel, deviceDriver);
                cmdLevelsByDeviceIndex[deviceIndex] = cmdLevel;
                deviceDiagnosticsCommands.DevicesCmdLevel.AddCmd(cmdLevel);
            }

            return true; // all good.
        }

        /// <summary>
        /// Returns false when no group is recorded for the index. The group is found by the index
        /// alone, so any driver with the same IndexOnHost removes it.
        /// </summary>
        public bool RemoveDeviceCommands(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
            ushort deviceIndex = deviceDriver.IndexOnHost;

            lock (cmdLevelsByDeviceIndex)
            {
                CmdLevel cmdLevelToRemove;
                if (!cmdLevelsByDeviceIndex.TryGetValue(deviceIndex, out cmdLevelToRemove))
                    return false;

                // The group is detached from the visible command tree before its dictionary entry
                // is dropped. Both steps happen inside the same lock.
                deviceDiagnosticsCommands.DevicesCmdLevel.RemoveCmd(cmdLevelToRemove);
                cmdLevelsByDeviceIndex.Remove(deviceIndex);
            }

            return true;
        }
        
        #endregion
    }

    /// <summary>
    /// A device command to print brief or detailed information about Dante devices (drivers) managed
    /// by the local Dante IO device driver manager.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    sealed internal class DevicesCommand : IDeviceCommand
    {
        const string NameArgument = "name";
        const string VerboseArgument = "verbose";

        /// <summary>
        /// Builds and returns an instance of <see cref="CmdBase"/> that represents this command.
        /// </summary>
        /// <returns>An instance of <see cref="CmdBase"/> that represents this command.</returns>
        public CmdBase BuildCmd()
        {
            // With no name argument, every hosted Dante driver is listed. The -v switch selects
            // the detailed printout.
            return new Cmd("Devices", "Print information about Dante IO device drivers.", Execute,
                new OptionalArgument(
                    NameArgument,
                    "Optional device name fragment to filter results by (case insensitive)."
                ),
                new SwitchArgument('v', VerboseArgument,
                    "Display verbose information about Dante IO devices instead of a basic summary.")
            );
        }

        void Execute(UserArgumentValues args)
        {
            var deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();

            // Matching is a case-insensitive substring test on ToLower. For example, "amp" matches
            // "StageAmp2".
            if (args.GetValueForArgument(NameArgument, out string nameArg))
            {
                // Filter by name.
                var nameLower = nameArg.ToLower();
                deviceDrivers = deviceDrivers.Where(dd => dd.Name.ToLower().Contains(nameLower));
            }

            // Convert to array now to the result, otherwise a linq exception will occur if, whilst printing, any
            // devices are enumerated and yield new values.
            var deviceDriversArray = deviceDrivers.ToArray();

            // Print some sort of message if there are no devices
            if (deviceDriversArray.Length == 0)
            {
                // An empty result, whether from no hosted drivers or no name match, prints this
                // message and skips the printer.
                Console.WriteLine("No devices found.");
                return;
            }

            // Print the devies
            DanteDeviceDriversPrinter.Print(
                deviceDriversArray,
                args.ArgumentIsPresent(VerboseArgument));
        }
    }

    /// <summary>
    /// Adds a command "Purge" with optional argument "deviceName" that allows the user to purge the specified device
    /// from the Fenrovo driver and from subsequent browses. If no arguments are supplied all client devices not online
    /// are purged.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    sealed internal class PurgeCommand : IDeviceCommand
    {
        /// <summary>
        /// The name of the command to purge a TempestDante device.
        /// </summary>
        public const String CommandName = "Purge";
        /// <summary>
        /// The command descrtiption found when issuing Help Purge.
        /// </summary>
        public const String CommandDescription = "Removes Dante devices that aren't online from the local system.";

        /// <summary>
        /// The purger used to remove devices.
        /// </summary>
        [Import]
        Purger purger;

        /// <summary>
        /// An OptionalArgument named "deviceName".
        /// </summary>
        public static readonly OptionalArgument DeviceNameArgument
            = new OptionalArgument("deviceName", "Optional name of a device, which may be full or partial.");

        /// <summary>
        /// Gets the constructed command base.
        /// </summary>
        /// <returns>The command base that allows a user to purge a TempestDante device.</returns>
        public CmdBase BuildCmd() {
            // The device name is optional. Its presence decides whether Execute purges one device
            // or all offline ones.
            return new Cmd(
                CommandName, CommandDescription, Execute, DeviceNameArgument);
        }

        void Execute(UserArgumentValues args)
        {
            // If a name is given, only that name is purged. If none is given, every device not
            // online is purged.
            if (args.GetValueForArgument(DeviceNameArgument.Name, out string deviceName))
                PurgeDeviceByName(deviceName);
            else
                PurgeAllDevicesNotOnline();
        }

        /// <summary>
        /// Purges the device matching the given name.
        /// </summary>
        /// <param name="deviceName">
        /// The full or partial name of the device to be purged.
        /// </param>
        void PurgeDeviceByName(string deviceName)
        {
            String deviceNameMatched;
            // A return of zero means nothing was purged. Otherwise deviceNameMatched holds the
            // name that was actually matched, which can be longer than a partial input.
            if (purger.PurgeDevicesByName(deviceName, out deviceNameMatched) == 0u)
                Console.WriteLine(@"Failed to purge ""{0}"" from the system.", deviceName);
            else
                Console.WriteLine(@"Purged {0}.", deviceNameMatched);
        }

        /// <summary>
        /// Purges all devices that aren't online.
        /// </summary>
        void PurgeAllDevicesNotOnline()
        {
            // Zero is reported as "nothing purged". For example, 1 prints "Purged 1 device." and 3
            // prints "Purged 3 devices."
            int devicesPurged = purger.PurgeAllDevicesNotOnline();
            if (devicesPurged == 0)
                Console.WriteLine("No devices could be purged at the present time.");
            else
                Console.WriteLine(
                    "Purged {0} device{1}.", devicesPurged,
                    devicesPurged > 1 ? "s" : System.String.Empty);
        }
    }

    /// <summary>
    /// An abstract side for any command that relates to serial connections.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    abstract class SerialConnectionCommand
    {
        /// <summary>
        /// The serial connection.
        /// </summary>
        protected readonly IHostsSerialConnectionDiagnostics serialConnectionHost;

        /// <summary>
        /// Initialises a serial command with the serial connection.
        /// </summary>
        protected SerialConnectionCommand(IHostsSerialConnectionDiagnostics serialConnectionHost)
        {
            // Every serial command shares this host. The address and port read and written by
            // Connect live on the host, so they are shared between all of these commands.
            this.serialConnectionHost = serialConnectionHost;
        }
    }

    /// <summary>
    /// The serial connection diagnostics for the device.
    /// </summary>
    class SerialConnectionDiagnostics
    {
        /// <summary>
        /// The root command with diagnostics for the device.
        /// </summary>
        readonly CmdLevel cmdLevel;

        /// <summary>
        /// Initialises a SerialConnectionDiagnostics with the serial connection to which the commands relate,
        /// </summary>
        internal SerialConnectionDiagnostics(IHostsSerialConnectionDiagnostics serialConnectionHost)
        {
            // The commands are created after this field is set, because their constructors add
            // themselves through the CmdLevel property.
            this.cmdLevel = new CmdLevel(
                "SerialConnection", "Diagnostics for the SerialConnection on the device.");
            // Add the various commands that operate with the serial connection.
            new SerialStatusCommand(serialConnectionHost, CmdLevel);
            new SerialGetCommand(serialConnectionHost, CmdLevel);
            new SerialSetCommand(serialConnectionHost, CmdLevel);
        new SerialConnectCommand(serialConnectionHost, CmdLevel);
        new SerialDisconnectCommand(serialConnectionHost, CmdLevel);
        }

        /// <summary>
        /// An externally accessible command to access the device diagonstic command.
        /// </summary>
        public CmdLevel CmdLevel { get { return cmdLevel; } }
    }

    /// <summary>
    /// The command that allows a user to connect to a serial device.
    /// </summary>
    sealed class SerialConnectCommand : SerialConnectionCommand
    {
        /// <summary>
        /// The address name for the serial device.
        /// </summary>
        public const string ServerAddressArgument = "serverAddress";
        /// <summary>
        /// The port number for the serial device.
        /// </summary>
        public const string ServerPortArgument = "serverPort";

        /// <summary>
        /// A switch argument value for the serial address.
        /// </summary>
        static readonly SwitchValueArgument ServerAddressSwitch = new SwitchValueArgument
                ('a', ServerAddressArgument, "Address of the Server");
        /// <summary>
        /// A switch argument value for the serial port.
        /// </summary>
        static readonly SwitchValueArgument ServerPortSwitch = new SwitchValueArgument
                ('p', ServerPortArgument, "Port of the Server");

        /// <summary>
        /// Initialises a SerialConnectCommand with the serial connection and parent command.
        /// </summary>
        public SerialConnectCommand(IHostsSerialConnectionDiagnostics serialConnectionHost, CmdLevel parentCmdLevel)
            : base(serialConnectionHost)
        {
            // Both switches are optional. A missing switch falls back to the host's stored address
            // or port.
            parentCmdLevel.AddCmd( new Cmd(
                "Connect", "Attempt to make a serial connection.",
                Execute, ServerAddressSwitch, ServerPortSwitch));
        }

        /// <summary>
        /// The command that will allow a user to connect to a serial device.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            // Address
            string serverAddress;
            // When no address is given, the host's current ConnectionAddress is used.
            if (!args.GetValueForArgument(ServerAddressArgument, out serverAddress))
                serverAddress = serialConnectionHost.ConnectionAddress;

            // Port
            int serverPort;
            string serverPortAsString;
            // A missing or unparsable port, such as "abc", falls back to the host's
            // ConnectionPort.
            if (!args.GetValueForArgument(ServerPortArgument, out serverPortAsString)
                || !int.TryParse(serverPortAsString, out serverPort))
            {
                serverPort = serialConnectionHost.ConnectionPort;
            }

            // Disconnect, if required.
            if (serialConnectionHost.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", serialConnectionHost.ConnectionAddress,
                    serialConnectionHost.ConnectionPort);
                // Any existing link is dropped before reconnecting. The disconnect message still
                // shows the old address and port, because they are overwritten only after it.
                serialConnectionHost.SerialConnection.Disconnect(false);
            }

            // Do connect
            Console.WriteLine("Connecting to {0}:{1}.", serverAddress, serverPort);
            // The chosen address and port are stored on the host before connecting, so later
            // Status and Connect calls without arguments reuse them.
            serialConnectionHost.ConnectionAddress = serverAddress;
            serialConnectionHost.ConnectionPort = serverPort;
            serialConnectionHost.SerialConnection.Connect(serverAddress, serverPort);
        }
    }

    /// <summary>
    /// Command to disconnect from the Serial Connection.
    /// </summary>
    sealed class SerialDisconnectCommand : SerialConnectionCommand
    {
        /// <summary>
        /// Creates a command to disconnect, which is added to the root command.
        /// </summary>
        public SerialDisconnectCommand(IHostsSerialConnectionDiagnostics serialConnectionHost, CmdLevel parentCmdLevel)
            : base(serialConnectionHost)
        {
            parentCmdLevel.AddCmd(new Cmd(
                "Disconnect", "Attempt to destroy a serial connection.",
                Execute));
        }

        /// <summary>
        /// Disconnect the serial connection, if connected.
        /// </summary>
        void Execute()
        {
            // Does nothing when not connected, so repeated Disconnect calls print nothing.
            if (serialConnectionHost.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", serialConnectionHost.ConnectionAddress, serialConnectionHost.ConnectionPort);
                serialConnectionHost.SerialConnection.Disconnect(false);
            }
        }
    }

    /// <summary>
    /// Command to send a Get Command over the serial connection.
    /// </summary>
    sealed class SerialGetCommand : SerialConnectionCommand
    {
        /// <summary>
        /// The parameter mandatory argument for the "getCmd".
        /// </summary>
        public const string ParameterArgumentName = "parameter";

        /// <summary>
        /// A mandatory argument for the parameter to "getCmd".
        /// </summary>
        static readonly MandatoryArgument ParameterArgument = new MandatoryArgument ("parameter", "Parameter to query");

        /// <summary>
        /// Creates a command to send a Get Command to a device.
        /// </summary>
        public SerialGetCommand(IHostsSerialConnectionDiagnostics serialConnectionHost, CmdLevel parentCmdLevel) : base(serialConnectionHost)
        {
            parentCmdLevel.AddCmd(new Cmd(
                "GetCmd", "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)",
                Execute, ParameterArgument));
        }

        /// <summary>
        /// Build and send a Get Command to a device.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            // The argument is mandatory, but the command still returns silently if no value comes
            // back.
            string parameterName;
            if (!args.GetValueForArgument(ParameterArgumentName, out parameterName))
                return;

            // Nothing is printed here. Any response appears only on the SerialConnection verbose
            // trace, as the command help says.
            serialConnectionHost.SendGetMessage(parameterName);
        }
    }

    /// <summary>
    /// Command to send a Set Command over the serial connection.
    /// </summary>
    sealed class SerialSetCommand : SerialConnectionCommand
    {
        /// <summary>
        /// The parameter mandatory argument for the "setCmd".
        /// </summary>
        public const string ParameterArgumentName = "parameter";
        /// <summary>
        /// A value mandatory argument for the value written in the "setCmd".
        /// </summary>
        public const string ValueArgumentName = "value";

        /// <summary>
        /// A mandatory argument for the parameter to "setCmd".
        /// </summary>
        static readonly MandatoryArgument ParameterArgument = new MandatoryArgument ("parameter", "Parameter to modify");
        /// <summary>
        /// A mandatory argument for the value to "setCmd".
        /// </summary>
        static readonly MandatoryArgument ValueArgument = new MandatoryArgument("value", "Value to apply");

        /// <summary>
        /// Creates a command to sent a Set Parameter Command to a device.
        /// </summary>
        public SerialSetCommand(IHostsSerialConnectionDiagnostics serialConnectionHost, CmdLevel parentCmdLevel) : base(serialConnectionHost)
        {
            parentCmdLevel.AddCmd(new Cmd(
                "SetCmd", "Send a Set Command to the serial connection.",
                Execute, ParameterArgument, ValueArgument));
        }

        /// <summary>
        /// Build and send a Set Command to a device.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            string parameterName;
            if (!args.GetValueForArgument(ParameterArgumentName, out parameterName))
                return;

            string value;
            // Both the parameter and the value must be present, or nothing is sent.
            if (!args.GetValueForArgument(ValueArgumentName, out value))
                return;

            serialConnectionHost.SendSetMessage(parameterName, value);
        }
    }

    /// <summary>
    /// Command to show the serial connection status.
    /// </summary>
    sealed class SerialStatusCommand : SerialConnectionCommand
    {
        /// <summary>
        /// Creates a command to show the connection status.
        /// </summary>
        public SerialStatusCommand(IHostsSerialConnectionDiagnostics serialConnectionHost, CmdLevel parentCmdLevel) : base(serialConnectionHost)
        {
            // The mixed case "STatus" is the name users type. Keep it as it is if scripts depend
            // on it.
            parentCmdLevel.AddCmd(new Cmd(
                "STatus", "Show serial connection state.", Execute));
        }

        /// <summary>
        /// Print connection status to the console.
        /// </summary>
        void Execute()
        {
            Console.WriteLine(@"Serial Connection Allowed = {0} ", serialConnectionHost.ConnectionAllowedDebugString);
            Console.WriteLine(@"Serial Connection Status = {0} ({1}:{2})",
                serialConnectionHost.IsConnected ? "Connected" : "Not Connected", serialConnectionHost.ConnectionAddress, serialConnectionHost.ConnectionPort);
            // SerialConnection may be null here, so the retry check is guarded.
            if (serialConnectionHost.SerialConnection != null && serialConnectionHost.SerialConnection.IsRetryInProgress())
                Console.WriteLine("Serial Connection Retry is In Progress");
        }
    }

    /// <summary>
    /// The serial connection interface.
    /// </summary>
    internal interface IHostsSerialConnectionDiagnostics : IHostsSerialConnection
    {
        /// <summary>
        /// Location of the serial connection component.
        /// </summary>
        SerialConnectionClient SerialConnection { get; }

        /// <summary>
        /// The serial server address.
        /// </summary>
        string ConnectionAddress { get; set; }

        /// <summary>
        /// The serial server port.
        /// </summary>
        int ConnectionPort { get; set; }

        /// <summary>
        /// The resaon for the serial connection being disabled.
        /// </summary>
        string ConnectionAllowedDebugString { get; }
    }

    /// <summary>
    /// Handles a connection monitoring client.
    /// </summary>
    internal interface IConMonClientHandler
    {
        void HandleClient(PRIRORA.DanteDotNet.ConMon.Client client);
    }

}
