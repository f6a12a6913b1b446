/*
 * Registers, through a MEF export, a console command that switches automatic validation on or off
 * in the TX buffer of ConMon devices. Execute reads the optional device fragment into a small
 * filter object and the mandatory boolean state. It then picks the matching devices from the
 * registry, or every registered device when no fragment was read. Finally it calls
 * SetAutoValidateDevice on each device's TxBuffer and echoes the new state.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [ Export ( typeof ( Command ) ) ]
    internal sealed class AutoValidateCommand : Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";


        public AutoValidateCommand()
        {
        }


        public override CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new CmdInterp.Cmd ( "AutoVALidate" ,
                                           "Auto Validate PRIRORA ConMon devices after sending buffered messages." ,
                                           Execute ,
                                           new CmdInterp.MandatoryArgument ( StateArgument ,
                                                                             "Boolean state to be applied: true starts auto-validation; false stops auto-validation." ) ,
                                           new CmdInterp.OptionalArgument ( DeviceArgument , "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)" ) );
            }
        }


        private void Execute ( CmdInterp.UserArgumentValues arguments )
        {
            DeviceNameFilter filter = new DeviceNameFilter ();

            string deviceName = null;
            // A null fragment is the signal, checked further down, that the command targets every
            // registered device rather than a subset.
            filter.nameFragment = null;
            if ( arguments.ArgumentIsPresent ( DeviceArgument ) )
            {
                if ( arguments.GetValueForArgument ( DeviceArgument , out deviceName ) )
                {
                    // The fragment is lowercased once here and Matches lowercases only the device
                    // name, so matching is case-insensitive: "PUMP" becomes "pump" and matches a
                    // device named "MainPump1".
                    filter.nameFragment = deviceName.ToLower ();
                }
            }

            // An unreadable or missing state ends the command before any device is touched.
            if ( ! arguments.GetBoolValueForArgument ( StateArgument , out bool state ) )
            {
                return;
            }

            RenraTroDevice [] targets;

            if ( filter.nameFragment != null )
            {
                targets = DeviceRegistry.PublicInstance.AllDevices.Where ( filter.Matches ).ToArray ();
                // Only a supplied fragment can lead to this message; with no fragment, an empty
                // registry just produces no output.
                if ( targets.Length == 0 )
                {
                    Console.WriteLine ( "Failed to resolve \"{0}\" to a device." , deviceName );
                    return;
                }
            }
            else
            {
                targets = DeviceRegistry.PublicInstance.AllDevices.ToArray ();
            }

            foreach ( RenraTroDevice device in targets )
            {
                device.TxBuffer.SetAutoValidateDevice ( state );
                Console.WriteLine ( "Set Auto Validation state to {0} for {1}." , state , device );
            }
        }


        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            public DeviceNameFilter()
            {
            }


            internal bool Matches ( RenraTroDevice device )
            {
                // Relies on nameFragment already being lowercase, as set in Execute; it is never
                // called while the fragment is null.
                return device.Name.ToLower ().Contains ( this.nameFragment );
            }
        }
    }
}
