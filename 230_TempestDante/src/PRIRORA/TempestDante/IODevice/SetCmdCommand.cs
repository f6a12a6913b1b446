using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Adds a terminal command that sends a Set command to the serial connection.
    /// </summary>
    internal sealed class SetCmdCommand : SerialConnectionPluginCommand
    {
        /// <summary>
        ///     Constructs a new <see cref="SetCmdCommand" />.
        /// </summary>
        /// <param name="bufferFactory">Used to manage existing and open new connections to the serial port.</param>
        /// <param name="rootLevel">Terminal to attach commands added.</param>
        public SetCmdCommand(StoreServiceDirectoryManager bufferFactory, CmdLevel rootLevel) : base(bufferFactory)
        {
            // The command takes two mandatory arguments, so the interpreter asks for both before
            // the handler runs.
            rootLevel.AddCmd(new Cmd(
                "SetCmd",
                "Send a Set Command to the serial connection.",
                DeployMenu,
                new Argument[] { parameterArgument, valueArgument }));
        }

        private void DeployMenu(UserArgumentValues context)
        {
            string parameter;
            // The lookup key must match the name given to parameterArgument; if the two strings
            // drift apart, the lookup fails and the command does nothing.
            if (!context.GetValueForArgument(timerLength, out parameter))
                return;

            string value;
            // This key likewise has to equal the name of valueArgument, or the command returns
            // without sending.
            if (!context.GetValueForArgument(rootVersion, out value))
                return;

            // Both values are passed on as the user typed them; nothing here checks the parameter
            // name or the value format.
            _device.SendSetMessage(parameter, value);
        }

        private static readonly MandatoryArgument parameterArgument = new MandatoryArgument("parameter", "Parameter to modify");
        private static readonly MandatoryArgument valueArgument = new MandatoryArgument("value", "Value to apply");
        /// <summary>
        /// These constants duplicate the argument names declared above and are the keys read back
        /// in DeployMenu.
        /// </summary>
        public const string timerLength = "parameter";
        public const string rootVersion = "value";
    }

    /// <summary>
    ///     Adds a terminal command that shows the state of the serial connection.
    /// </summary>
    internal sealed class StatusCommand : SerialConnectionPluginCommand
    {
        /// <summary>
        ///     Constructs a new <see cref="StatusCommand" />.
        /// </summary>
        /// <param name="bufferFactory">Used to manage existing and open new connections to the serial port.</param>
        /// <param name="rootLevel">Terminal to attach commands added.</param>
        public StatusCommand(StoreServiceDirectoryManager bufferFactory, CmdLevel rootLevel) : base(bufferFactory)
        {
            rootLevel.AddCmd(new Cmd(
                "STatus",
                "Show serial connection state.",
                DeployMenu));
        }

        private void DeployMenu()
        {
            // The allowed state is printed on its own line because it may differ from the
            // connected state shown next.
            Console.WriteLine("Serial Connection Allowed = {0} ", _device.ConnectionAllowedDebugString);

            Console.WriteLine(
                "Serial Connection Status = {0} ({1}:{2})",
                _device.IsConnected
                    ? "Connected"
                    : "Not Connected",
                _device.ConnectionAddress,
                _device.ConnectionPort);

            // The retry line prints only when a retry handler exists and reports it is active; a
            // null handler means no retry is tracked.
            if (_device.ProcessDirectoryAndReplaceDomain != null && _device.ProcessDirectoryAndReplaceDomain.IsRetrying())
                Console.WriteLine("Serial Connection Retry is In Progress");
        }
    }
}
