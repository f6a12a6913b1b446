/*
 * Adds a "SetCmd" command that sends a set message, made of a parameter name and a value, over the
 * host's serial connection.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.CmdInterp;

    sealed class SerialPortCmdSet : SerialPortCmdBase
    {
        /// <summary>
        /// These names equal the mandatory arguments' names and are used to look up their values.
        /// </summary>
        public const string ParameterName = "parameter";
        public const string ValueName = "value";

        private static readonly MandatoryArgument parameterArgument =
            new MandatoryArgument("parameter", "Parameter to modify");
        private static readonly MandatoryArgument valueArgument =
            new MandatoryArgument("value", "Value to apply");

        public SerialPortCmdSet(NodeListOutlineAttribute serialConnectionHost, CmdLevel cmdLevel)
            : base(serialConnectionHost)
        {
            cmdLevel.AddCmd(new Cmd(
                "SetCmd",
                "Send a Set Command to the serial connection.",
                this.Execute,
                parameterArgument, valueArgument));
        }

        private void Execute(UserArgumentValues values)
        {
            String param;
            // Both arguments are required. If either is missing, the command returns and nothing
            // is sent.
            if (!values.GetValueForArgument(ParameterName, out param))
            {
                return;
            }

            String value;
            if (!values.GetValueForArgument(ValueName, out value))
            {
                return;
            }

            this.serialConnectionHost.SendSetMessage(param, value);
        }
    }
}
