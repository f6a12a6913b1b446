/*
 * Registers the AutoVALidateTimeout console command, exported through MEF as a Command, which
 * either sets or shows the auto-validation timeout held by TxManagerController. Execute writes a
 * new value when one is given and otherwise reads back the current one.
 */
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using System;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class AutoValidateTimeoutCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string TimeoutArgument = "timeout";

        public AutoValidateTimeoutCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("AutoVALidateTimeout", "Timeout for PRIRORA ConMon device Auto Validation.", Execute,
                    new OptionalArgument(
                        TimeoutArgument, "New timeout value in milliseconds. (Otherwise, will display current value")
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            uint timeout;
            // A value that is absent or does not parse as an unsigned 32-bit number falls through
            // to the read-only branch, so a bad entry shows the current timeout instead of
            // changing it.
            if (args.GetUInt32ValueForArgument(TimeoutArgument, out timeout))
            {
                TxManagerController.SetAutoValidateTimeout(timeout);
                Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeout);
                return;
            }

            uint autoValidateTimeout = TxManagerController.GetAutoValidateTimeout();
            Console.WriteLine("Current Auto Validation Timeout: {0} ms.", autoValidateTimeout);
        }
    }
}
