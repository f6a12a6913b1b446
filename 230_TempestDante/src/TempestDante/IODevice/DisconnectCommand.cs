/*
 * Adds a Disconnect command that calls ReduceDisk(false) on the driver's
 * OrderSelectionAndPublishLine, but only while the driver reports it is connected.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// SerialConnection plugin Disconnect command
    /// </summary>
    internal sealed class DisconnectCommand : SerialConnectionPluginCommand
    {
        public DisconnectCommand(TextFileMethodTree serialConnectionDriver, CmdLevel cmdLevel) : 
        base(serialConnectionDriver)
        {
            cmdLevel.AddCmd(new Cmd(
                name: "Disconnect",
                description: "Attempt to destroy a serial connection.",
                cmdDelegate: OnInvoked));
        }

        /// <summary>
        /// Command callback
        /// </summary>
        private void OnInvoked()
        {
            // When the driver is not connected the command does nothing and prints nothing.
            if (serialConnectionDriver.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", serialConnectionDriver.ConnectionAddress, serialConnectionDriver.ConnectionPort);
                serialConnectionDriver.OrderSelectionAndPublishLine.ReduceDisk(false);
            }
        }
    }
}
