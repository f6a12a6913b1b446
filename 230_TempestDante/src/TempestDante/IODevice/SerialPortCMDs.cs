/*
 * Builds a SerialConnection command level of console diagnostics for a
 * DomainSerializerDriveConverter device. SerialConnectionCommands creates the level and constructs
 * one object per action, and each object registers its Cmd on that level in its own constructor.
 * The objects are not stored and are reached only through the Execute delegates they register. All
 * of them share the same device and act on it when run: reporting status, sending get and set
 * messages, and connecting or disconnecting.
 */
using System;
using PRIRORA.CmdInterp;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base for the serial commands; it only holds the device that each subclass's Execute acts on.
    /// </summary>
    internal abstract class SerialConnectionCommand
    {
        protected readonly DomainSerializerDriveConverter device;

        protected SerialConnectionCommand(DomainSerializerDriveConverter device)
        {
            this.device = device;
        }
    }

    internal class SerialConnectionCommands
    {
        private readonly CmdLevel cmdLevel;

        internal SerialConnectionCommands(DomainSerializerDriveConverter device)
        {
            cmdLevel = new CmdLevel("SerialConnection",
                "Diagnostics for the SerialConnection on the device.");
            // CmdLevel returns the field assigned just above, so the level must exist before these
            // constructors register on it.
            new SerialStatusCommand(device, CmdLevel);
            new SerialGetCommand(device, CmdLevel);
            new SerialSetCommand(device, CmdLevel);
            new SerialConnectCommand(device, CmdLevel);
            new SerialDisconnectCommand(device, CmdLevel);
        }

        public CmdLevel CmdLevel => cmdLevel;
    }

    internal sealed class SerialConnectCommand : SerialConnectionCommand
    {
        /// <summary>
        /// These names must match the long names of the switch arguments below, because Execute
        /// looks up values by name.
        /// </summary>
        public const string ServerAddressArgumentName = "serverAddress";
        public const string ServerPortArgumentName = "serverPort";

        public SerialConnectCommand(DomainSerializerDriveConverter device, CmdLevel parent) : base(
            device)
        {
            // Both switches, -a and -p, are optional, and Execute supplies defaults for either.
            parent.AddCmd(new Cmd(
                "Connect",
                "Attempt to make a serial connection.",
                Execute,
                ServerAddressArgument, ServerPortArgument));
        }

        //network
        private static readonly SwitchValueArgument ServerAddressArgument = new SwitchValueArgument('a',
            "serverAddress",
            "Address of the Server");

        private static readonly SwitchValueArgument ServerPortArgument = new SwitchValueArgument('p',
            "serverPort",
            "Port of the Server");

        private void Execute(UserArgumentValues arguments)
        {
            if (!arguments.GetValueForArgument(ServerAddressArgumentName, out var address))
            {
                address = device.ConnectionAddress;
            }

            // A missing or non-numeric port, such as "-p abc", falls back to the current
            // ConnectionPort. The range is not checked, so "-p 99999" is passed on unchanged.
            if (!arguments.GetValueForArgument(ServerPortArgumentName, out var portText) ||
                !int.TryParse(portText, out var port))
            {
                port = device.ConnectionPort;
            }

            // An open connection is detached first, and the old address and port are printed
            // before being overwritten below.
            if (device.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", device.ConnectionAddress,
                    device.ConnectionPort);
                device.OrderSolutionAndAddCommand.DetachAction(false);
            }

            Console.WriteLine("Connecting to {0}:{1}.", address, port);
            // The target is stored on the device before DeploySymbol, so a later Status or
            // Disconnect reports these values whatever the connect attempt does.
            device.ConnectionAddress = address;
            device.ConnectionPort = port;
            device.OrderSolutionAndAddCommand.DeploySymbol(address, port);
        }
    }

    internal sealed class SerialDisconnectCommand : SerialConnectionCommand
    {
        public SerialDisconnectCommand(DomainSerializerDriveConverter device, CmdLevel parent) : base(
            device)
        {
            parent.AddCmd(new Cmd(
                "Disconnect",
                "Attempt to destroy a serial connection.",
                Execute));
        }

        private void Execute()
        {
            // Disconnect does nothing and prints nothing when no connection is open.
            if (device.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", device.ConnectionAddress, device.ConnectionPort);
                device.OrderSolutionAndAddCommand.DetachAction(false);
            }
        }
    }

    internal sealed class SerialGetCommand : SerialConnectionCommand
    {
        public const string ParameterArgumentName = "parameter";

        public SerialGetCommand(DomainSerializerDriveConverter device, CmdLevel parent) : base(
            device)
        {
            // This command only sends the request. According to its description, any response
            // appears on the Verbose trace and is not printed here.
            parent.AddCmd(new Cmd(
                "GetCmd",
                "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)",
                Execute,
                ParameterArgument));
        }

        private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument(ParameterArgumentName,
            "Parameter to query");

        private void Execute(UserArgumentValues arguments)
        {
            // Although the argument is mandatory, this check still avoids sending a message when
            // no value comes back.
            if (!arguments.GetValueForArgument(ParameterArgumentName, out var parameter))
            {
                return;
            }

            device.SendGetMessage(parameter);
        }
    }

    internal sealed class SerialSetCommand : SerialConnectionCommand
    {
        public const string ParameterArgumentName = "parameter";
        public const string ValueArgumentName = "value";

        public SerialSetCommand(DomainSerializerDriveConverter device, CmdLevel parent) :
            base(device)
        {
            parent.AddCmd(new Cmd(
                "SetCmd",
                "Send a Set Command to the serial connection.",
                Execute,
                ParameterArgument, ValueArgument));
        }

        private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument(ParameterArgumentName,
            "Parameter to modify");

        private static readonly MandatoryArgument ValueArgument = new MandatoryArgument(ValueArgumentName, "Value to apply");

        /// <summary>
        /// Both the parameter and the value must be present; if either is missing, nothing is sent.
        /// </summary>
        private void Execute(UserArgumentValues arguments)
        {
            if (!arguments.GetValueForArgument(ParameterArgumentName, out var parameter))
            {
                return;
            }

            if (!arguments.GetValueForArgument(ValueArgumentName, out var value))
            {
                return;
            }

            device.SendSetMessage(parameter, value);
        }
    }

    internal sealed class SerialStatusCommand : SerialConnectionCommand
    {
        public SerialStatusCommand(DomainSerializerDriveConverter device, CmdLevel parent) : base(device)
        {
            parent.AddCmd(new Cmd("STatus", "Show serial connection state.", Execute));
        }

        private void Execute()
        {
            Console.WriteLine("Serial Connection Allowed = {0} ", device.ConnectionAllowedDebugString);
            Console.WriteLine("Serial Connection Status = {0} ({1}:{2})",
                device.IsConnected ? "Connected" : "Not Connected", device.ConnectionAddress,
                device.ConnectionPort);
            // The null check lets Status run even when OrderSolutionAndAddCommand is absent. A
            // true result from AddTemplate is reported as a retry in progress.
            if (device.OrderSolutionAndAddCommand != null && device.OrderSolutionAndAddCommand.AddTemplate())
            {
                Console.WriteLine("Serial Connection Retry is In Progress");
            }
        }
    }
}
