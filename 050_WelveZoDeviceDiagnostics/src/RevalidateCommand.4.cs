/*
 * Registers the REVALIDATE console command, which forces selected devices to re-validate by
 * invalidating their state and then validating it again. Devices come from the registry,
 * optionally narrowed by a case-insensitive name fragment. Each selected device gets a warning
 * trace and a console line, and its state then goes through Invalidate and Validate(false) in that
 * order.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [ Export ( typeof ( Command ) ) ]
    internal sealed class RevalidateCommand : Command
    {
        private const string DeviceNameArgument = "device name";


        public RevalidateCommand()
        {
        }


        public override CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new CmdInterp.Cmd ( "REVALIDATE" ,
                                           "Revalidates device(s) by requesting a bulk status update." ,
                                           Execute ,
                                           new CmdInterp.OptionalArgument ( DeviceNameArgument , "Device name fragment to filter results by (case insensitive)." ) );
            }
        }


        private void Execute ( CmdInterp.UserArgumentValues arguments )
        {
            DeviceNameFilter filter = new DeviceNameFilter ();

            var currentDevices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable ();
            if ( arguments.GetValueForArgument ( DeviceNameArgument , out filter.nameFragment ) )
            {
                // A fragment that matches nothing leaves an empty array, and the command ends
                // without any message.
                currentDevices = currentDevices.Where ( filter.Matches ).ToArray ();
            }

            foreach ( var currentDevice in currentDevices )
            {
                // The warning is traced before the attempt, so the device's trace records the
                // command-line request even if both steps fail.
                currentDevice.TraceSource.TraceEvent ( TraceEventType.Warning , 0 , "Revalidating via command line." );
                Console.WriteLine ( "Revalidating {0}." , currentDevice );
                var deviceState = currentDevice.State;
                // Validate is attempted only when Invalidate succeeded; the else-if chain reports
                // whichever step failed first and moves on to the next device.
                if ( ! deviceState.Invalidate () )
                {
                    Console.WriteLine ( "Failed to invalidate {0}." , currentDevice );
                }
                else if ( ! deviceState.Validate ( false ) )
                {
                    Console.WriteLine ( "Failed to validate {0}." , currentDevice );
                }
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
                // Name and fragment are both lowercased, which makes the match case-insensitive.
                return device.Name.ToLower ().Contains ( this.nameFragment.ToLower () );
            }
        }
    }
}
