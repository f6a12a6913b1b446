/*
 * Connects TDM-based device drivers to the routing engine's connection manager and adds console
 * commands for devices on bulk I/O MADI ports. A shared lookup picks the imported connection
 * factory whose protocol equals the requested one and asks it for the local host's transmit or
 * receive terminal. ComponentLoader combines that lookup with the driver's TDM protocol and host
 * id to build primary-rank connections between the host and the device address. It deregisters the
 * directions the driver's flags forbid and registers the ones they allow. The exported CLEAR,
 * FORCE and PARAM commands are collected by DeviceCmdLevelComponent into a "DEVice" level, which
 * is added under the bulk I/O command level supplied at bootstrap.
 */
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Cmd = PRIRORA.CmdInterp.Cmd;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Extends routing engine's functionality to support TDM-based communications protocol processing modules.
    /// </summary>
    [Export(typeof(ILooksUpLocalHostTdmTerminals))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    #pragma warning disable CC0091 // Make method static
    sealed class LocalHostTdmTerminalLookup : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
    {
        public LocalHostTdmTerminalLookup() { }

        /// <summary>
        /// The host id is narrowed to short before the factory sees it. In an unchecked context,
        /// values above 32767 wrap around, so 40000 becomes -25536.
        /// </summary>
        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
        {
            // A null result means no imported factory handles this protocol. Both terminal getters
            // report that case as an ArgumentException.
            LocalHostTdmConnectionFactory factory = FindConnectionFactory(communicationsProtocol);
            if(factory == null)
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");

            return factory.GetLocalTerminal((short)hostId, SignalFlows.Transmit);
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
        {
            LocalHostTdmConnectionFactory factory = FindConnectionFactory(communicationsProtocol);
            if(factory == null)
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");

            return factory.GetLocalTerminal((short)hostId, SignalFlows.Receive);
        }

        /// <summary>
        /// Returns the first imported component whose CommunicationsProtocol Equals the argument,
        /// or null when none matches. If several match, the later ones are never used.
        /// </summary>
        LocalHostTdmConnectionFactory FindConnectionFactory(TdmCommunicationsProtocol communicationsProtocol)
        {
            return Components
                .FirstOrDefault(factory => factory.CommunicationsProtocol.Equals(communicationsProtocol));
        }
    }

    /// <summary>
    /// Extends <see cref="PRIRORA.IODevice.DeviceDriverPropertyManager"/> by adding behavior that is specific to TDM-based
    /// communications protocol handlers.
    /// </summary>
    class ComponentLoader : DeviceDriverPropertyManager
    {
        public ComponentLoader(DeviceDriverBase deviceDriver) : base(deviceDriver) { }

        /// <summary>
        /// Throws rather than returning null in two cases: when the driver is missing, and when its
        /// protocol is unset or is not a TdmCommunicationsProtocol, because the "as" cast yields
        /// null for both.
        /// </summary>
        TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                DeviceDriverBase deviceDriver = DeviceDriver;

                if(deviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");

                TdmCommunicationsProtocol tdmProtocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;

                if (tdmProtocol == null)
                {
                    throw new InvalidOperationException(string.Format(
                        "Can not build connections for \"{0}\" because communications protocol is not set.",
                        deviceDriver));
                }

                return tdmProtocol;
            }
        }

        /// <summary>
        /// Returns the id of the host that holds the driver, and throws when the driver or its host
        /// is missing. The connection-id builders pass this value to the terminal lookup as the
        /// host id.
        /// </summary>
        public int ConnectToolbox
        {
            get
            {
                if (DeviceDriver == null)
                    throw new InvalidOperationException("Device driver is null");

                IHostsDevices hostController = DeviceDriver.Host;

                if (hostController == null)
                {
                    throw new InvalidOperationException(string.Format(
                        "Can not build connections for \"{0}\" because it has no host.",
                        DeviceDriver));
                }

                return hostController.Id;
            }
        }

        /// <summary>
        /// Deregisters the connection id of each direction the driver may not use. DisconnectEditor
        /// then registers connections for the directions that remain allowed.
        /// </summary>
        public void SortStore(IEnvironment environment)
        {
            // NetManager is fetched from the environment's services on each call and is not
            // cached. The same happens for the terminal lookup in the id builders.
            ConnectionsManager connectionsManager = environment.Services.Get<NetManager>().Connections;

            if (!HostCanTransmitToDevice)
            {
                ConnectionID txConnectionId = BuildTxConnectionId(environment);
                connectionsManager.Deregister(txConnectionId);
            }
            if (!HostCanReceiveFromDevice)
            {
                ConnectionID rxConnectionId = BuildRxConnectionId(environment);
                connectionsManager.Deregister(rxConnectionId);
            }

            DisconnectEditor(environment);
        }

        /// <summary>
        /// Builds whichever of the transmit and receive connections the flags permit and drops the
        /// nulls. Returns true when nothing needs registering, or when Register gives back no
        /// items; otherwise it returns false.
        /// </summary>
        public bool DisconnectEditor(IEnvironment environment)
        {
            Connection[] connections = new Connection[]
            {
                BuildTxConnection(environment),
                BuildRxConnection(environment)
            }.WhereNotNull().ToArray();

            if (connections.Length == 0)
                return true;

            return !environment.Services.Get<NetManager>().Connections.Register(connections).Any();
        }

        /// <summary>
        /// The transmit id runs from the local host's TDM transmit terminal to terminal 0 at the
        /// device's host address.
        /// </summary>
        ConnectionID BuildTxConnectionId(IEnvironment environment)
        {
            Terminal source = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, ConnectToolbox);
            Terminal destination = new Terminal(DeviceAddress.HostID, 0);
            return new ConnectionID(source, destination, SignalFlows.Transmit);
        }

        /// <summary>
        /// The receive id runs from terminal 1 at the device's host address to the local host's TDM
        /// receive terminal.
        /// </summary>
        ConnectionID BuildRxConnectionId(IEnvironment environment)
        {
            Terminal source = new Terminal(DeviceAddress.HostID, 1);
            Terminal destination = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, ConnectToolbox);
            return new ConnectionID(source, destination, SignalFlows.Transmit);
        }

        /// <summary>
        /// Returns null when the host may not transmit to the device, so DisconnectEditor skips
        /// this direction.
        /// </summary>
        Connection BuildTxConnection(IEnvironment environment)
        {
            if (!HostCanTransmitToDevice)
                return null;

            ConnectionID connectionId = BuildTxConnectionId(environment);
            return TdmProtocol.BuildConnection(connectionId, RedundancyRank.Primary);
        }

        /// <summary>
        /// Returns null when the host may not receive from the device.
        /// </summary>
        Connection BuildRxConnection(IEnvironment environment)
        {
            if (!HostCanReceiveFromDevice)
                return null;

            ConnectionID connectionId = BuildRxConnectionId(environment);
            return TdmProtocol.BuildConnection(connectionId, RedundancyRank.Primary);
        }
    }

    /// <summary>
    /// Provides a command that clears device instances from the I/O ports.
    /// </summary>
    [Export(typeof(CommandBase))]
    #pragma warning disable CC0091 // Make method static
    sealed class ClearDeviceCommand : CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor]
        ClearDeviceCommand()
        {
            // The argument order defines the command's syntax: an optional host, an optional port
            // and the "all" switch.
            this.cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", ExecuteCommand, OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
        }

        public override Cmd Cmd => this.cmd;

        /// <summary>
        /// The "all" switch takes precedence over any host or port given. Without it, a host number
        /// is required, and a port narrows the clear to a single port. Any exception raised in
        /// these steps is printed and not rethrown.
        /// </summary>
        void ExecuteCommand(UserArgumentValues arguments)
        {
            try
            {
                if (arguments.ArgumentIsPresent("all"))
                {
                    ClearAllDevices();
                    return;
                }

                if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out int hostIndex))
                {
                    Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }

                if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out int portIndex))
                    ClearPort(hostIndex, portIndex);
                else
                    ClearPortRange(hostIndex);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Encountered an error clearing devices: {0}", ex.Message);
            }
        }

        /// <summary>
        /// A null range from the lookup ends the command without further output here.
        /// </summary>
        void ClearPortRange(int rangeIndex)
        {
            MadiPortRangeDriver bulkIoHost = GetMadiPortRange(rangeIndex);
            if (bulkIoHost == null)
                return;
            // ClearDevice is called inside the Where filter as the sequence is enumerated, so
            // every primary port is cleared once and only the failures are printed. The printed
            // number is IndexOnHost as stored.
            foreach (PrimaryMadiPortDriver port in bulkIoHost.PrimaryMadiPortDrivers.Where(FailedToClear))
                Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
        }

        /// <summary>
        /// The printed port name reuses the user's own range and port numbers, for example "2.3".
        /// </summary>
        void ClearPort(int rangeIndex, int portIndex)
        {
            MainDspCorePrimaryMadiPortDriver port = GetMadiPort(rangeIndex, portIndex);
            if (port == null)
                return;
            string portName = string.Format("{0}.{1}", rangeIndex, portIndex);
            Console.WriteLine(DeviceManager.ClearDevice(port.GlobalIndex, 0, default(RemovalPolicy)) ? "Cleared device on {0}." : "Failed to device on {0}.", portName);
        }

        /// <summary>
        /// Clears every primary port in every range and prints nothing, whatever ClearDevice
        /// returns.
        /// </summary>
        void ClearAllDevices()
        {
            foreach (PrimaryMadiPortDriver port in DeviceManager.MadiPortRangeDrivers.SelectMany(portRange => portRange.PrimaryMadiPortDrivers))
                DeviceManager.ClearDevice(port.GlobalIndex, 0, default(RemovalPolicy));
        }

        bool FailedToClear(PrimaryMadiPortDriver port)
        {
            return !DeviceManager.ClearDevice(port.GlobalIndex, 0, default(RemovalPolicy));
        }
    }

    /// <summary>
    /// Provides a command that "forces" (or instantiates) device drivers to be created for MADI ports.
    /// </summary>
    [Export(typeof(CommandBase))]
    #pragma warning disable CC0091 // Make method static
    sealed class ForceDeviceCommand : CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor]
        ForceDeviceCommand()
        {
            // deviceType is the only mandatory argument. Host, port and "all" follow, as in CLEAR.
            this.cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", ExecuteCommand, 
                new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."),
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument);
        }

        public override Cmd Cmd => this.cmd;

        /// <summary>
        /// The device type is checked first, then "all", then the host. A port given after a host
        /// narrows forcing to one port. Errors are printed and not thrown.
        /// </summary>
        void ExecuteCommand(UserArgumentValues arguments)
        {
            try
            {
                if (!arguments.GetValueForArgument("deviceType", out string deviceType))
                {
                    Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                    return;
                }

                if (arguments.ArgumentIsPresent("all"))
                {
                    ForceOnAllPorts(deviceType);
                    return;
                }

                if(!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out int hostIndex))
                {
                    Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                if(arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out int portIndex))
                    ForceOnPort(hostIndex, portIndex, deviceType);
                else
                    ForceOnPortRange(hostIndex, deviceType);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Encountered an error forcing devices: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Both the range and the settings for the device type must resolve; otherwise the method
        /// returns without forcing anything. Each port prints a success or failure line, with the
        /// port shown as IndexOnHost + 1, so index 0 appears as "range.1".
        /// </summary>
        void ForceOnPortRange(int rangeIndex, string deviceType)
        {
            MadiPortRangeDriver bulkIoHost = GetMadiPortRange(rangeIndex);
            if (bulkIoHost == null)
                return;

            DeviceSettings deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings == null)
                return;

            // Messages show the range and port number.
            foreach (PrimaryMadiPortDriver port in bulkIoHost.PrimaryMadiPortDrivers)
                Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex)
                    ? "Forced {0} on {1}."
                    : "Failed to force {0} on {1}.", deviceType, string.Format("{0}.{1}", rangeIndex, port.IndexOnHost + 1));
        }

        void ForceOnPort(int rangeIndex, int portIndex, string deviceType)
        {
            MainDspCorePrimaryMadiPortDriver port = GetMadiPort(rangeIndex, portIndex);
            if (port == null)
                return;

            DeviceSettings deviceSettings = GetDeviceSettings(deviceType);
            if (deviceSettings == null)
                return;

            string portName = string.Format("{0}.{1}", rangeIndex, portIndex);

            Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex)
                ? "Forced {0} on {1}."
                : "Failed to force {0} on {1}.", deviceType, portName);
        }

        /// <summary>
        /// A null result from GetDeviceSettings stops the method before any port is touched.
        /// </summary>
        void ForceOnAllPorts(string deviceType)
        {
            DeviceSettings deviceSettings = GetDeviceSettings(deviceType);

            if (deviceSettings == null)
                return;

            // ForceDevice runs inside the query's where clause while the foreach enumerates, so
            // each port is forced once and only the failures are printed. Both numbers are printed
            // one-based: a range with GlobalIndex 0 and a port with IndexOnHost 2 print as "1.3".
            foreach(string portName in
                from portRange in DeviceManager.MadiPortRangeDrivers
                from port in portRange.PrimaryMadiPortDrivers
                where !DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex)
                select string.Format("{0}.{1}", portRange.GlobalIndex + 1, port.IndexOnHost + 1))
            {
                Console.WriteLine("Failed to force device on {0}.", portName);
            }
        }
    }

    #pragma warning disable CC0091 // Make method static
    /// <summary>
    /// Provides a utility <see cref="CmdLevel"/> that bundles together other commands that pertain to the BulkIO
    /// module on the server.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DeviceCmdLevelComponent : ServerBootstrapComponent
    {
        /// <summary>
        /// The level is static, so every instance of this component adds commands to the same
        /// CmdLevel object.
        /// </summary>
        static readonly CmdLevel deviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

        [ImportingConstructor]
        DeviceCmdLevelComponent([Import]IProvidesBulkIoCmdLevel bulkIoCmdLevelProvider, [ImportMany]IEnumerable<CommandBase> commands)
        {
            foreach (CommandBase command in commands)
                deviceCmdLevel.AddCmd(command.Cmd);

            bulkIoCmdLevelProvider.CmdLevel.AddCmd(deviceCmdLevel);
        }
    }

    /// <summary>
    /// Provides a command that gets/sets values of device parameters compatible with MADI.
    /// </summary>
    [Export(typeof(CommandBase))]
    #pragma warning disable CC0091 // Make method static
    sealed class DeviceParameterCmd : CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor]
        DeviceParameterCmd()
        {
            this.cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", ExecuteCommand,
                CommandArguments.ToArray());
        }

        public override Cmd Cmd => this.cmd;

        /// <summary>
        /// Host and port come first, followed by DeviceParameterCommand's standard arguments, and
        /// that order becomes the argument list of the PARAM Cmd.
        /// </summary>
        static IEnumerable<Argument> CommandArguments => Enumerables.Flatten(new IEnumerable<Argument>[] { new Argument[] { MandatoryHostArgument, MandatoryPortArgument }, DeviceParameterCommand.StandardArguments });

        /// <summary>
        /// The results of the GetInt32ValueForArgument calls are ignored; only a negative number is
        /// rejected, before the port lookup. The port must exist and host at least one device. Only
        /// the first hosted device receives the parameter get or set.
        /// </summary>
        void ExecuteCommand(UserArgumentValues arguments)
        {
            try
            {
                arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out int hostIndex);

                if(hostIndex < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", hostIndex);
                    return;
                }

                arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out int portIndex);

                if (portIndex < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", portIndex);
                    return;
                }

                MainDspCorePrimaryMadiPortDriver port = GetMadiPort(hostIndex, portIndex);

                if(port == null)
                {
                    Console.WriteLine("Failed to find port {0} in object with range number {1}.",
                        portIndex, hostIndex);
                    return;
                }

                // The hosted devices are copied to an array so that the emptiness check and the
                // index into it work on one snapshot.
                DeviceDriverBase[] deviceDrivers = port.DevicesHost.HostedDevices.ToArray();

                if(deviceDrivers.Length == 0)
                {
                    Console.WriteLine("No devices on {0}", port);
                    return;
                }

                DeviceDriverBase deviceDriver = deviceDrivers[0];

                DeviceParameterCommand.Execute(arguments, deviceDriver);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
            }
        }
    }
}
