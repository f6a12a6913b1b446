/*
 * Adds a "SetCmd" command that sends a parameter name and a value, both mandatory arguments, to
 * the driver's SendSetMessage.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class SerialConnectionSetCommand : SerialConnectionCommand
    {
        public const string ParameterArgumentName = "parameter";
        public const string ValueArgumentName = "value";

        private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument("parameter", "Parameter to modify");
        private static readonly MandatoryArgument ValueArgument = new MandatoryArgument("value", "Value to apply");

        public SerialConnectionSetCommand(AssistantStackEditorSerializer deviceDriver, CmdLevel cmdLevel)
            : base(deviceDriver)
        {
            cmdLevel.AddCmd(new Cmd("SetCmd", "Send a Set Command to the serial connection.",
                                    Execute,
                                    ParameterArgument, ValueArgument));
        }

        private void Execute(UserArgumentValues arguments)
        {
            string parameter;
            // Nothing is sent unless both values are found. The constants used for lookup must
            // equal the names given to the two arguments.
            if (!arguments.GetValueForArgument(ParameterArgumentName, out parameter))
            {
                return;
            }

            string value;
            if (!arguments.GetValueForArgument(ValueArgumentName, out value))
            {
                return;
            }

            // Both strings are passed on exactly as typed; the value is not parsed or checked
            // here.
            deviceDriver.SendSetMessage(parameter, value);
        }
    }
}
