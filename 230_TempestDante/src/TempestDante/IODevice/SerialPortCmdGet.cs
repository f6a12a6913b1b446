/*
 * Adds a "GetCmd" command that sends a get message for one named parameter over the host's serial
 * connection. The response is not printed here.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.CmdInterp;

    sealed class SerialPortCmdGet : SerialPortCmdBase
    {
        public const string ParameterName = "parameter";

        private static readonly MandatoryArgument parameterArgument =
            new MandatoryArgument("parameter", "Parameter to query");

        public SerialPortCmdGet(NodeListOutlineAttribute serialConnectionHost, CmdLevel cmdLevel)
            : base(serialConnectionHost)
        {
            cmdLevel.AddCmd(new Cmd(
                "GetCmd",
                "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)",
                this.Execute,
                parameterArgument));
        }

        private void Execute(UserArgumentValues values)
        {
            String param;
            // The parameter is mandatory; without a value the command returns without sending
            // anything.
            if (!values.GetValueForArgument(ParameterName, out param))
            {
                return;
            }

            this.serialConnectionHost.SendGetMessage(param);
        }
    }
}
