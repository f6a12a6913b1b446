/*
 * Registers a console command that either sets or reports the global auto-validation timeout held
 * by TxManagerController, in milliseconds. A single optional unsigned argument decides which of
 * the two happens.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [ Export ( typeof ( Command ) ) ]
    internal sealed class AutoValidateTimeoutCommand : Command
    {
        private const string TimeoutArgument = "timeout";


        public AutoValidateTimeoutCommand()
        {
        }


        public override CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new CmdInterp.Cmd ( "AutoVALidateTimeout" ,
                                           "Timeout for PRIRORA ConMon device Auto Validation." ,
                                           Execute ,
                                           new CmdInterp.OptionalArgument ( TimeoutArgument , "New timeout value in milliseconds. (Otherwise, will display current value" ) );
            }
        }


        private void Execute ( CmdInterp.UserArgumentValues arguments )
        {
            // When no UInt32 value is obtained for the timeout, whether it was omitted or could
            // not be read as one, the command reports the current value instead of changing it.
            if ( arguments.GetUInt32ValueForArgument ( TimeoutArgument , out uint timeout ) )
            {
                TxManagerController.SetAutoValidateTimeout ( timeout );

                Console.WriteLine ( "Set Auto Validation Timeout to {0} ms." , timeout );
            }
            else
            {
                uint currentTimeout = TxManagerController.GetAutoValidateTimeout ();

                Console.WriteLine ( "Current Auto Validation Timeout: {0} ms." , currentTimeout );
            }
        }
    }
}
