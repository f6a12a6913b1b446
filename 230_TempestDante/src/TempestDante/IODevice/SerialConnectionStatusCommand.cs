/*
 * Adds a "STatus" command. It prints whether a serial connection is allowed and whether the driver
 * is connected, with its address and port. It adds a retry line when the connection object's
 * SearchBookmark returns true.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class SerialConnectionStatusCommand : SerialConnectionCommand
    {
        public SerialConnectionStatusCommand(AssistantStackEditorSerializer deviceDriver, CmdLevel cmdLevel)
            : base(deviceDriver)
        {
            cmdLevel.AddCmd(new Cmd("STatus", "Show serial connection state.",
                                    Execute));
        }

        private void Execute()
        {
            Console.WriteLine("Serial Connection Allowed = {0} ", deviceDriver.ConnectionAllowedDebugString);
            Console.WriteLine("Serial Connection Status = {0} ({1}:{2})", deviceDriver.IsConnected ? "Connected" : "Not Connected", deviceDriver.ConnectionAddress, deviceDriver.ConnectionPort);

            // The null check lets the status be printed for a driver that has no connection
            // object; the retry line is then omitted.
            if (deviceDriver.CopyDriveAndReplaceBuilder != null)
            {
                if (deviceDriver.CopyDriveAndReplaceBuilder.SearchBookmark())
                {
                    Console.WriteLine("Serial Connection Retry is In Progress");
                }
            }
        }
    }
}
