/*
 * Registers a console command that sets the auto-validation timeout held by TxManagerController
 * when a value is given, or shows the current value when none is.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateTimeoutCommand : Command
    {
        public override CmdInterp.CmdBase BuildCmd => new CmdInterp.Cmd(
            "AutoVALidateTimeout",
            "Timeout for PRIRORA ConMon device Auto Validation.",
            Execute,
            new CmdInterp.OptionalArgument(TimeoutArgument, "New timeout value in milliseconds. (Otherwise, will display current value"));

        private void Execute(CmdInterp.UserArgumentValues arguments)
        {
            // When the optional argument is absent or cannot be read as an unsigned 32-bit value,
            // the call reports false and the command shows the current timeout instead of changing
            // it; values are in milliseconds.
            if (arguments.GetUInt32ValueForArgument(TimeoutArgument, out uint timeout))
            {
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
            }
            else
            {
                var currentTimeout = TxManagerController.GetAutoValidateTimeout();
                Console.WriteLine("Current Auto Validation Timeout: {0} ms.", currentTimeout);
            }
        }

        const string TimeoutArgument = "timeout";
    }
}
