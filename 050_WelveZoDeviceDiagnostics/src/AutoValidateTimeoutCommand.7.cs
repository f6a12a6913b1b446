/*
 * Implements the AutoVALidateTimeout console command, which sets or reports the auto-validation
 * timeout, in milliseconds, held by TxManagerController.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateTimeoutCommand : Command
    {
        private const string TimeoutArgument = "timeout";


        public override PRIRORA.CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd(
                    "AutoVALidateTimeout",
                    "Timeout for PRIRORA ConMon device Auto Validation.",
                    Execute,

                    new OptionalArgument(
                        TimeoutArgument,
                        "New timeout value in milliseconds. (Otherwise, will display current value"
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            uint timeout;
            // A true return means a uint was read, so the new value is applied; when the call
            // returns false, including when the argument is omitted, the command only reads back
            // and prints the current setting.
            if (arguments.GetUInt32ValueForArgument(TimeoutArgument, out timeout))
            {
                // The setting goes through TxManagerController rather than any single device, so
                // it has no device scope.
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
            }
            else
            {
                uint currentTimeout = TxManagerController.GetAutoValidateTimeout();
                Console.WriteLine("Current Auto Validation Timeout: {0} ms.", currentTimeout);
            }
        }
    }
}
