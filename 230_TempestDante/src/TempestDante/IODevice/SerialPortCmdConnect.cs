/*
 * Adds a "Connect" command that connects the host's serial connection. The address and port come
 * from the -a and -p switches, or from the host's stored values when a switch is absent.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.CmdInterp;

    sealed class SerialPortCmdConnect : SerialPortCmdBase
    {
        public const string ServerAddressName = "serverAddress";
        /// <summary>
        /// These names equal the switches' long names and are used to read the switches' values.
        /// </summary>
        public const string ServerPortName = "serverPort";

        private static readonly SwitchValueArgument serverAddressArgument =
            new SwitchValueArgument('a', "serverAddress", "Address of the Server");

        private static readonly SwitchValueArgument serverPortArgument =
            new SwitchValueArgument('p', "serverPort", "Port of the Server");

        public SerialPortCmdConnect(NodeListOutlineAttribute serialConnectionHost, CmdLevel cmdLevel)
            : base(serialConnectionHost)
        {
            cmdLevel.AddCmd(new Cmd(
                "Connect",
                "Attempt to make a serial connection.",
                this.Execute,
                serverAddressArgument, serverPortArgument));
        }

        private void Execute(UserArgumentValues values)
        {
            String addr;
            if (!values.GetValueForArgument(ServerAddressName, out addr))
            {
                addr = this.serialConnectionHost.ConnectionAddress;
            }

            String portStr;
            Int32 port;
            // A missing or non-numeric port, such as "-p abc", falls back to the stored port.
            if (!values.GetValueForArgument(ServerPortName, out portStr) || 
                !Int32.TryParse(portStr, out port))
            {
                port = this.serialConnectionHost.ConnectionPort;
            }

            // An existing connection is dropped first, and it is printed with the old address and
            // port before they are overwritten.
            if (this.serialConnectionHost.IsConnected)
            {
                Console.WriteLine("Disconnecting from {0}:{1}", this.serialConnectionHost.ConnectionAddress, this.serialConnectionHost.ConnectionPort);
                this.serialConnectionHost.LoadPaneAndReplacePage.JoinXmlFile(false);
            }

            Console.WriteLine("Connecting to {0}:{1}.", addr, port);
            // The new address and port are stored before connecting, so Status and Disconnect
            // report them afterwards.
            this.serialConnectionHost.ConnectionAddress = addr;
            this.serialConnectionHost.ConnectionPort = port;
            this.serialConnectionHost.LoadPaneAndReplacePage.NavigateMemory(addr, port);
        }
    }
}
