/*
 * Adds a "GetCmd" command that passes one mandatory parameter name to the driver's SendGetMessage.
 * No response is printed here.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class SerialConnectionGetCommand : SerialConnectionCommand
    {
        public const string ParameterArgumentName = "parameter";
        private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument("parameter", "Parameter to query");

        public SerialConnectionGetCommand(AssistantStackEditorSerializer deviceDriver, CmdLevel cmdLevel)
            : base(deviceDriver)
        {
            cmdLevel.AddCmd(new Cmd("GetCmd", "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)",
                                    Execute,
                                    ParameterArgument));
        }

        private void Execute(UserArgumentValues arguments)
        {
            string parameter;
            // Nothing is sent when the value is absent. The lookup string must equal the
            // argument's own name, "parameter".
            if (!arguments.GetValueForArgument(ParameterArgumentName, out parameter))
            {
                return;
            }

            // The parameter text is passed on exactly as typed, with no validation here.
            deviceDriver.SendGetMessage(parameter);
        }
    }
}
