/*
 * Adds a DEVice command level to the command interpreter and fills it with the imported device
 * commands, including CLEAR, PARAM and FORCE for bulk I/O devices on MADI ports. MEF builds
 * DeviceCommandsBootstrap with every exported CommandBase, adds each command's Cmd to the static
 * level, and then nests that level under the level supplied by IProvidesCmdLevel. Each command
 * builds its Cmd once in its constructor and binds its OnCommand handler to it. Handlers choose a
 * target from the all switch or from host and port numbers, find it through base class helpers,
 * call DeviceManager, and print the outcome to the console.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.SolraLor;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA;

namespace PRIRORA
{
    namespace BulkIO
    {
        using PRIRORA.Diagnostics;

        /// <summary>
        /// Exported as a server bootstrap component so that composition creates it; all of its work
        /// happens in the importing constructor.
        /// </summary>
        [Export(typeof(UtilsLib.Composition.IServerBootstrapComponent))]
        sealed class DeviceCommandsBootstrap : UtilsLib.Composition.IServerBootstrapComponent
        {
            [ImportingConstructor]
            DeviceCommandsBootstrap([Import] IProvidesCmdLevel provider, [ImportMany] IEnumerable<CommandBase> components)
            {
                // Every imported command is added to the level first, and only then is the filled
                // level nested under the provider's level.
                foreach (CommandBase component in components) deviceCmdLevel.AddCmd(component.Cmd);
                provider.CmdLevel.AddCmd(deviceCmdLevel);
            }

            /// <summary>
            /// Static, so one level object exists before any constructor runs and is shared by
            /// every instance of this class.
            /// </summary>
            static readonly PRIRORA.CmdInterp.CmdLevel deviceCmdLevel = new PRIRORA.CmdInterp.CmdLevel("DEVice", "Commands relating to bulk I/O devices.");
        }
    }

    namespace BulkIO.Diagnostics
    {
        [Export(typeof(CommandBase))]
        sealed class ClearCommand : CommandBase
        {
            [ImportingConstructor]
            ClearCommand()
            {
                // Host, port and all are all optional here; OnCommand checks which combination is
                // valid, not the argument definitions.
                cmd = new PRIRORA.CmdInterp.Cmd
                (
                    "CLEAR", "Clears device(s) from I/O ports.",
                    OnCommand,
                    OptionalHostArgument,
                    OptionalPortArgument,
                    SwitchAllArgument
                );
            }

            readonly PRIRORA.CmdInterp.Cmd cmd;
            public override PRIRORA.CmdInterp.Cmd Cmd { get { return cmd; } }

            void OnCommand(PRIRORA.CmdInterp.UserArgumentValues arguments)
            {
                try
                {
                    // The all switch takes priority, so host and port are ignored even when they
                    // are given.
                    if (arguments.ArgumentIsPresent("all"))
                    {
                        ClearAll();
                        return;
                    }

                    int hostNumber;
                    // Without all, a host is required and a port alone is not enough. For example,
                    // host 2 alone clears every port of host 2, while host 2 with port 3 clears
                    // only that port.
                    if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostNumber))
                    {
                        Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                        return;
                    }

                    int portNumber;
                    if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber)) ClearPort(hostNumber, portNumber);
                    else ClearRange(hostNumber);
                }
                catch (Exception exception)
                {
                    // Any exception from lookup or clearing ends the command with this message
                    // rather than reaching the interpreter.
                    Console.WriteLine("Encountered an error clearing devices: {0}", exception.Message);
                }
            }

            void ClearRange(int hostNumber)
            {
                // A null range means the host was not found, and nothing is cleared or printed
                // here.
                MadiPortRangeDriver range = GetMadiPortRange(hostNumber);
                if (range == null) return;
                // Where calls FailsToClear on every port, so the clearing happens as the loop
                // enumerates. Every port is attempted, and only failures are printed, each by its
                // IndexOnHost.
                foreach (PrimaryMadiPortDriver port in range.PrimaryMadiPortDrivers.Where(FailsToClear))
                {
                    Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
                }
            }

            void ClearPort(int hostNumber, int portNumber)
            {
                // DeviceManager identifies the port by its GlobalIndex, not by the host and port
                // numbers the user typed.
                MainDspCorePrimaryMadiPortDriver port = GetMadiPort(hostNumber, portNumber);
                if (port == null) return;
                string portId = string.Format("{0}.{1}", hostNumber, portNumber);
                Console.WriteLine(DeviceManager.ClearDevice(port.GlobalIndex) ? "Cleared device on {0}." : "Failed to clear device on {0}.", portId);
            }

            void ClearAll()
            {
                // Flattens the ports of every range and clears each one by GlobalIndex; the
                // results are not reported, so nothing is printed.
                foreach (PRIRORA.BulkIO.PrimaryMadiPortDriver port in DeviceManager.MadiPortRangeDrivers.SelectMany(range => range.PrimaryMadiPortDrivers)) DeviceManager.ClearDevice(port.GlobalIndex);
            }

            /// <summary>
            /// This predicate has a side effect: it performs the clear and returns true when the
            /// clear failed.
            /// </summary>
            bool FailsToClear(PrimaryMadiPortDriver port)
            {
                return !DeviceManager.ClearDevice(port.GlobalIndex);
            }
        }

        [Export(typeof(CommandBase))]
        sealed class ParamCommand : CommandBase
        {
            [ImportingConstructor]
            ParamCommand()
            {
                // The mandatory host and port come first, followed by the shared device-parameter
                // arguments.
                cmd = new PRIRORA.CmdInterp.Cmd
                (
                    "PARAM", "Gets/sets values of parameters of devices on MADI ports.",
                    OnCommand,
                    CommandArguments.ToArray()
                );
            }

            public override PRIRORA.CmdInterp.Cmd Cmd { get { return cmd; } }
            readonly PRIRORA.CmdInterp.Cmd cmd;

            static IEnumerable<PRIRORA.CmdInterp.Argument> CommandArguments
            {
                get
                {
                    // Rebuilt on each access; Flatten joins the host/port pair and
                    // DeviceParameterCommand.StandardArguments in that order.
                    return UtilsLib.Enumerables.Flatten(new IEnumerable<PRIRORA.CmdInterp.Argument>[]
                    {
                        new PRIRORA.CmdInterp.Argument[] { MandatoryHostArgument, MandatoryPortArgument },
                        IODevice.Parameter.DeviceParameterCommand.StandardArguments
                    });
                }
            }

            void OnCommand(PRIRORA.CmdInterp.UserArgumentValues arguments)
            {
                try
                {
                    int hostNumber;
                    arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out hostNumber);
                    // Only a negative value is rejected here; zero passes on to the port lookup.
                    if (hostNumber < 0)
                    {
                        Console.WriteLine("Invalid range number {0}.", hostNumber);
                        return;
                    }

                    int portNumber;
                    arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNumber);
                    if (portNumber < 0)
                    {
                        Console.WriteLine("Invalid port number {0}.", portNumber);
                        return;
                    }

                    MainDspCorePrimaryMadiPortDriver port = GetMadiPort(hostNumber, portNumber);
                    if (port == null)
                    {
                        Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber, hostNumber);
                        return;
                    }

                    // Copying the hosted devices to an array makes the emptiness check and the
                    // first element come from the same snapshot.
                    IODevice.DeviceDriverBase[] devices = port.DevicesHost.HostedDevices.ToArray();
                    if (devices.Length == 0)
                    {
                        Console.WriteLine("No devices on {0}", port);
                        return;
                    }

                    // Only the first hosted device is addressed; any further devices on the port
                    // are not reached by this command.
                    IODevice.DeviceDriverBase deviceDriver = devices[0];
                    IODevice.Parameter.DeviceParameterCommand.Execute(arguments, deviceDriver);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", exception.Message);
                }
            }
        }

        [Export(typeof(CommandBase))]
        sealed class ForceCommand : CommandBase
        {
            [ImportingConstructor]
            ForceCommand()
            {
                // deviceType is mandatory and comes first, followed by the same host, port and all
                // arguments that CLEAR uses.
                cmd = new PRIRORA.CmdInterp.Cmd
                (
                    "FORCE", "Forces instances of device drivers on I/O ports.",
                    OnCommand,
                    new PRIRORA.CmdInterp.MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input).", new object[0]),
                    OptionalHostArgument,
                    OptionalPortArgument,
                    SwitchAllArgument
                );
            }

            public override PRIRORA.CmdInterp.Cmd Cmd { get { return cmd; } }
            readonly PRIRORA.CmdInterp.Cmd cmd;

            void OnCommand(PRIRORA.CmdInterp.UserArgumentValues arguments)
            {
                try
                {
                    string deviceTypeName;
                    // The device type is checked before the all switch, so FORCE with all still
                    // needs a type.
                    if (!arguments.GetValueForArgument("deviceType", out deviceTypeName))
                    {
                        Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                        return;
                    }

                    if (arguments.ArgumentIsPresent("all"))
                    {
                        ForceOnAll(deviceTypeName);
                        return;
                    }

                    int hostNumber;
                    if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostNumber))
                    {
                        Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                        return;
                    }

                    int portNumber;
                    // Same selection as CLEAR: a port narrows the target to that one port;
                    // otherwise every port of the host is forced.
                    if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber)) ForceOnPort(hostNumber, portNumber, deviceTypeName);
                    else ForceOnRange(hostNumber, deviceTypeName);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Encountered an error forcing devices: {0}", exception.Message);
                }
            }

            void ForceOnRange(int hostNumber, string deviceTypeName)
            {
                MadiPortRangeDriver range = GetMadiPortRange(hostNumber);
                if (range == null) return;
                // The range is resolved before the settings, so an unknown host stops the command
                // before the device type is looked up.
                NetworkTypes.IODevice.DeviceSettings deviceSettings = GetDeviceSettings(deviceTypeName);
                if (deviceSettings == null) return;
                foreach (PrimaryMadiPortDriver port in range.PrimaryMadiPortDrivers)
                {
                    // Unlike ClearRange, every port is reported, success or failure, and the port
                    // is shown as IndexOnHost + 1.
                    Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceTypeName, string.Format("{0}.{1}", hostNumber, port.IndexOnHost + 1));
                }
            }

            void ForceOnPort(int hostNumber, int portNumber, string deviceTypeName)
            {
                MainDspCorePrimaryMadiPortDriver port = GetMadiPort(hostNumber, portNumber);
                if (port == null) return;
                NetworkTypes.IODevice.DeviceSettings deviceSettings = GetDeviceSettings(deviceTypeName);
                if (deviceSettings == null) return;
                string id = string.Format("{0}.{1}", hostNumber, portNumber);
                Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceTypeName, id);
            }

            void ForceOnAll(string deviceTypeName)
            {
                NetworkTypes.IODevice.DeviceSettings deviceSettings = GetDeviceSettings(deviceTypeName);
                if (deviceSettings == null) return;
                // The query is lazy, so ForceDevice runs inside Where as the loop pulls each port.
                // Each port is forced once, and only failures reach the body. A failed port prints
                // as range.port, one-based from GlobalIndex and IndexOnHost; for example,
                // GlobalIndex 0 with IndexOnHost 2 prints 1.3.
                foreach
                (
                    string id in
                        DeviceManager.MadiPortRangeDrivers
                        .SelectMany(portRange => portRange.PrimaryMadiPortDrivers, (portRange, port) => new { portRange, port })
                        .Where(pair => !DeviceManager.ForceDevice(deviceSettings, pair.port.GlobalIndex))
                        .Select(pair => string.Format("{0}.{1}", pair.portRange.GlobalIndex + 1, pair.port.IndexOnHost + 1))
                )
                {
                    Console.WriteLine("Failed to force device on {0}.", id);
                }
            }
        }
    }
}
