/*
 * Exports a command that either sets or shows the auto-validation timeout, in milliseconds,
 * through the static TxManagerController, with no device selection involved.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [System.ComponentModel.Composition.Export(typeof(Command))]
    internal sealed class AutoValidateTimeoutCommand : Command
    {
        private const string TimeoutArgument = "timeout";

        [System.ComponentModel.Composition.Import]
        public ILooksUpDevices DevicesLookup { get; private set; }

        public AutoValidateTimeoutCommand() {}

        public override CmdBase BuildCmd => new Cmd(
            "AutoVALidateTimeout",
            "Timeout for PRIRORA ConMon device Auto Validation.",
            Execute,
            new OptionalArgument(TimeoutArgument, "New timeout value in milliseconds. (Otherwise, will display current value")
        );

        private void Execute(UserArgumentValues arguments)
        {
            // Whenever this call returns false, including when the argument is omitted, nothing is
            // changed and the current value is printed instead.
            if (arguments.GetUInt32ValueForArgument(TimeoutArgument, out var timeout))
            {
                TxManagerController.SetAutoValidateTimeout(timeout);
                System.Console.WriteLine(@"Set Auto Validation Timeout to {0} ms.", timeout);
                // Returning here keeps the set path from also printing the current value.
                return;
            }

            var currentTimeout = TxManagerController.GetAutoValidateTimeout();
            System.Console.WriteLine(@"Current Auto Validation Timeout: {0} ms.", currentTimeout);
        }
    }
}
