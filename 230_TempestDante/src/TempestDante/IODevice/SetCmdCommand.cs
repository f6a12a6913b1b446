using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// SerialConnection plugin SetCmd command
    /// </summary>
    internal sealed class SetCmdCommand : SerialConnectionPluginCommand
    {
        /// <summary>
        /// Name of the "parameter" argument.
        /// </summary>
        public const string ParameterArgumentName = "parameter";

        /// <summary>
        /// Name of the "value" argument.
        /// </summary>
        public const string ValueArgumentName = "value";

        public SetCmdCommand(TextFileMethodTree serialConnectionDriver, CmdLevel cmdLevel) : 
        base(serialConnectionDriver)
        {
            cmdLevel.AddCmd(new Cmd(
                name: "SetCmd",
                description: "Send a Set Command to the serial connection.",
                cmdArgsDelegate: OnInvoked,
                arguments: new[] { parameterArgument, valueArgument}));
        }

        /// <summary>
        /// Argument 1 of 2: Parameter to modify
        /// </summary>
        private static readonly MandatoryArgument parameterArgument = new MandatoryArgument(name: ParameterArgumentName, description: "Parameter to modify");

        /// <summary>
        /// Argument 2 of 2: Value to apply
        /// </summary>
        private static readonly MandatoryArgument valueArgument = new MandatoryArgument(name: ValueArgumentName, description: "Value to apply");

        /// <summary>
        /// Command callback
        /// </summary>
        private void OnInvoked(UserArgumentValues args)
        {
            // Both mandatory values must be present; if either is missing nothing is sent.
            if (!args.GetValueForArgument(ParameterArgumentName, out string parameter))
            {
                return;
            }

            if(!args.GetValueForArgument(ValueArgumentName, out string value))
            {
                return;
            }

            // Parameter and value are passed through as raw strings with no validation or parsing
            // here.
            serialConnectionDriver.SendSetMessage(parameter, value);
        }
    }
}
