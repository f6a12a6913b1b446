/*
 * Handles AutoVALidateTimeout, which either sets or reports the auto-validation timeout held by
 * TxManagerController, depending on whether a UInt32 timeout value can be read.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateTimeoutCommand : Command
    {
        private const String TimeoutArgument = "timeout";

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "AutoVALidateTimeout",
                    "Timeout for PRIRORA ConMon device Auto Validation.",
                    Execute,
                    new OptionalArgument(
                        TimeoutArgument,
                        "New timeout value in milliseconds. (Otherwise, will display current value"));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            UInt32 timeout;
            // Only a successful parse changes the timeout. Any false result falls through to the
            // read-only branch, so nothing here reports a bad value as an error. A value of 0 is
            // passed on as is.
            if( args.GetUInt32ValueForArgument(AutoValidateTimeoutCommand.TimeoutArgument, out timeout) )
            {
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
            }
            else
            {
                var current = TxManagerController.GetAutoValidateTimeout();
                Console.WriteLine("Current Auto Validation Timeout: {0} ms.", current);
            }
        }
    }
}
