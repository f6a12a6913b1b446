/*
 * Adds a "STatus" command that prints whether a serial connection is allowed and whether it is
 * connected, with the stored address and port. It also prints a notice when a retry is in
 * progress.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.CmdInterp;

    sealed class SerialPortCmdStatus : SerialPortCmdBase
    {
        public SerialPortCmdStatus(NodeListOutlineAttribute serialConnectionHost, CmdLevel cmdLevel)
            : base(serialConnectionHost)
        {
            cmdLevel.AddCmd(new Cmd(
                "STatus",
                "Show serial connection state.",
                this.Execute));
        }

        private void Execute()
        {
            Console.WriteLine("Serial Connection Allowed = {0} ", this.serialConnectionHost.ConnectionAllowedDebugString);
            Console.WriteLine("Serial Connection Status = {0} ({1}:{2})",
                (this.serialConnectionHost.IsConnected ? "Connected" : "Not Connected"),
                this.serialConnectionHost.ConnectionAddress, this.serialConnectionHost.ConnectionPort);
            // The helper is null-checked before the retry query, so a host without one prints only
            // the first two lines.
            if (this.serialConnectionHost.LoadPaneAndReplacePage != null && this.serialConnectionHost.LoadPaneAndReplacePage.AttachComponent())
            {
                Console.WriteLine("Serial Connection Retry is In Progress");
            }
        }
    }
}
