/*
 * Adds a "Disconnect" command that drops the host's serial connection only when it is connected;
 * otherwise it does nothing and prints nothing.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.CmdInterp;

    sealed class SerialPortCmdDisconnect : SerialPortCmdBase
    {
        public SerialPortCmdDisconnect(NodeListOutlineAttribute serialConnectionHost, CmdLevel cmdLevel)
            : base(serialConnectionHost)
        {
            cmdLevel.AddCmd(new Cmd(
                "Disconnect",
                "Attempt to destroy a serial connection.",
                this.Execute));
        }

        private void Execute()
        {
            if (this.serialConnectionHost.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", this.serialConnectionHost.ConnectionAddress, this.serialConnectionHost.ConnectionPort);
                // This is the same false-argument call that Connect uses to drop an existing
                // connection.
                this.serialConnectionHost.LoadPaneAndReplacePage.JoinXmlFile(false);
            }
        }
    }
}
