/*
 * Adds a GetCmd command that passes one mandatory parameter string to the driver's SendGetMessage.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// SerialConnection plugin GetCmd command
    /// </summary>
    internal sealed class GetCmdCommand : SerialConnectionPluginCommand
    {
        /// <summary>
        /// Name of the "parameter" argument.
        /// </summary>
        public const string ParameterArgumentName = "parameter";

        /// <summary>
        /// The Cmd keeps a delegate to OnInvoked, so this instance stays reachable after the
        /// constructor's caller discards it.
        /// </summary>
        public GetCmdCommand(TextFileMethodTree serialConnectionDriver, CmdLevel cmdLevel) : 
        base(serialConnectionDriver)
        {
            cmdLevel.AddCmd(new Cmd(
                name: "GetCmd",
                description: "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)",
                cmdArgsDelegate: OnInvoked,
                arguments: new[] { parameterArgument}));
        }

        /// <summary>
        /// Argument: Parameter to query
        /// </summary>
        private static readonly MandatoryArgument parameterArgument = new MandatoryArgument(name: ParameterArgumentName, description: "Parameter to query");

        /// <summary>
        /// Command callback
        /// </summary>
        private void OnInvoked(UserArgumentValues args)
        {
            // If the parameter value cannot be read, the command returns without any message and
            // sends nothing.
            if (!args.GetValueForArgument(ParameterArgumentName, out string parameter))
            {
                return;
            }

            // Nothing is printed here; the command only hands the parameter to the driver.
            serialConnectionDriver.SendGetMessage(parameter);
        }
    }
}
