/*
 * Adds a "Connect" command to a serial connection command level. Execute takes the server address
 * and port from the -a and -p switches and falls back to the driver's current values for either
 * one. If the driver is connected, it disconnects first. It then stores the new address and port
 * on the driver and asks the driver's connection object to connect.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class SerialConnectionConnectCommand : SerialConnectionCommand
    {
        private static readonly SwitchValueArgument ServerAddressArgument = new SwitchValueArgument('a', "serverAddress", "Address of the Server");
        private static readonly SwitchValueArgument ServerPortArgument = new SwitchValueArgument('p', "serverPort", "Port of the Server");

        /// <summary>
        /// Values are looked up by these strings, so they must match the names given to the switch
        /// arguments above.
        /// </summary>
        public const string ServerAddressArgumentName = "serverAddress";
        public const string ServerPortArgumentName = "serverPort";

        public SerialConnectionConnectCommand(AssistantStackEditorSerializer deviceDriver, CmdLevel cmdLevel)
            : base(deviceDriver)
        {
            cmdLevel.AddCmd(
                new Cmd(
                    "Connect", "Attempt to make a serial connection.",
                    Execute, ServerAddressArgument, ServerPortArgument));
        }

        private void Execute(UserArgumentValues arguments)
        {
            string serverAddress;
            if (!arguments.GetValueForArgument(ServerAddressArgumentName, out serverAddress))
            {
                serverAddress = deviceDriver.ConnectionAddress;
            }

            string strServerPort;
            int serverPort;
            // A missing or non-numeric port falls back to the current one: with a current port of
            // 5000, "-p abc" connects to 5000. The parsed value gets no range check.
            if (!arguments.GetValueForArgument(ServerPortArgumentName, out strServerPort) || !int.TryParse(strServerPort, out serverPort))
            {
                serverPort = deviceDriver.ConnectionPort;
            }

            if (deviceDriver.IsConnected)
            {
                // This prints the old address and port, because the driver's values are
                // overwritten only further down.
                Console.WriteLine("Disconnecting from {0}:{1}", deviceDriver.ConnectionAddress, deviceDriver.ConnectionPort);
                deviceDriver.CopyDriveAndReplaceBuilder.DetachDockingPane(false);
            }

            Console.WriteLine("Connecting to {0}:{1}.", serverAddress, serverPort);

            // The target is stored before the connection is requested, so later Status and
            // Disconnect output shows the new address and port.
            deviceDriver.ConnectionAddress = serverAddress;
            deviceDriver.ConnectionPort = serverPort;
            deviceDriver.CopyDriveAndReplaceBuilder.AddSelection(serverAddress, serverPort);
        }
    }
}
