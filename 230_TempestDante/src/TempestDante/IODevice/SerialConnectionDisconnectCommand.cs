/*
 * Adds a "Disconnect" command. When the driver reports a connection, it prints the current address
 * and port and detaches through the driver's connection object. When the driver is not connected,
 * it does nothing and prints nothing.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class SerialConnectionDisconnectCommand : SerialConnectionCommand
    {
        public SerialConnectionDisconnectCommand(AssistantStackEditorSerializer deviceDriver, CmdLevel cmdLevel)
            : base(deviceDriver)
        {
            cmdLevel.AddCmd(new Cmd("Disconnect", "Attempt to destroy a serial connection.",
                                    Execute));
        }

        private void Execute()
        {
            if (deviceDriver.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", deviceDriver.ConnectionAddress,
                                        deviceDriver.ConnectionPort);
                deviceDriver.CopyDriveAndReplaceBuilder.DetachDockingPane(false);
            }
        }
    }
}
