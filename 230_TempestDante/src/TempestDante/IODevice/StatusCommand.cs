/*
 * Adds a STatus command that prints whether the driver allows a connection, its connection state
 * and stored endpoint, and a retry line when FormatSolution reports true.
 */
using PRIRORA.CmdInterp;
using System;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// SerialConnection plugin Status command
    /// </summary>
    internal sealed class StatusCommand : SerialConnectionPluginCommand
    {
        public StatusCommand(TextFileMethodTree serialConnectionDriver, CmdLevel cmdLevel) : 
        base(serialConnectionDriver)
        {
            cmdLevel.AddCmd(new Cmd(
                name: "STatus",
                description: "Show serial connection state.",
                cmdDelegate: OnInvoked));
        }

        /// <summary>
        /// Command callback
        /// </summary>
        private void OnInvoked()
        {
            Console.WriteLine("Serial Connection Allowed = {0} ", serialConnectionDriver.ConnectionAllowedDebugString);
            // The address and port are printed even when not connected; they are the values
            // Connect last stored.
            Console.WriteLine("Serial Connection Status = {0} ({1}:{2})",
                           (serialConnectionDriver.IsConnected) ? "Connected" : "Not Connected",
                           serialConnectionDriver.ConnectionAddress,
                           serialConnectionDriver.ConnectionPort);
            // The null check comes first, so a driver without this member prints only the first
            // two lines and FormatSolution is never called.
            if((serialConnectionDriver.OrderSelectionAndPublishLine != null) &&
            (serialConnectionDriver.OrderSelectionAndPublishLine.FormatSolution()))
            {
                Console.WriteLine("Serial Connection Retry is In Progress");
            }
        }
    }
}
