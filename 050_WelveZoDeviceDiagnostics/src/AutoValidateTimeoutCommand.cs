/*
 * Console command, exported through MEF, that sets or shows the single auto-validation timeout
 * held by TxManagerController, in milliseconds.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;


namespace WelveZo.Device.Diagnostics {
    [Export(typeof(Command))]
    // ReSharper disable once UnusedMember.Global
    internal sealed class AutoValidateTimeoutCommand : Command {
        private const string timeoutArgument = @"timeout";

        public AutoValidateTimeoutCommand()  {
        }

        public override CmdBase BuildCmd {
            get => new Cmd(@"AutoVALidateTimeout",
                           @"Timeout for PRIRORA ConMon device Auto Validation.",
                           Execute,
                           new OptionalArgument(timeoutArgument,
                                                @"New timeout value in milliseconds. (Otherwise, will display current value"));
        }

        private void Execute(UserArgumentValues values) {
            // When the optional argument parses as a UInt32, it is stored and the command returns;
            // for example "AutoVALidateTimeout 500" sets 500 ms. When the argument is absent or
            // can't be parsed, the current value is read back and printed instead.
            if (values.GetUInt32ValueForArgument(timeoutArgument,
                                                 out uint timeout)) {
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
                return;
            }

            var value = TxManagerController.GetAutoValidateTimeout();
            Console.WriteLine("Current Auto Validation Timeout: {0} ms.", value);
        }
    }
}
