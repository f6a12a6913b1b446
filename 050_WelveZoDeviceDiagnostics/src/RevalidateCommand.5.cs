/*
 * Handles REVALIDATE, which puts each selected device through an invalidate-then-validate cycle on
 * its State object. Before that, it logs a warning to the device's TraceSource and echoes the
 * device to the console.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RevalidateCommand : Command
    {
        private const String DeviceNameArgument = "device name";

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "REVALIDATE",
                    "Revalidates device(s) by requesting a bulk status update.",
                    Execute,
                    new OptionalArgument(
                        DeviceNameArgument,
                        "Device name fragment to filter results by (case insensitive)."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            String nameFragment;
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();
            if( args.GetValueForArgument(RevalidateCommand.DeviceNameArgument, out nameFragment) )
            {
                // This is a case-insensitive fragment match. When nothing matches, the loop runs
                // zero times and no message is printed.
                devices = devices.Where(d => d.Name.ToLower().Contains(nameFragment.ToLower())).ToArray();
            }
            foreach( var device in devices )
            {
                // The warning is traced before any state change, so the log records the attempt
                // even when it fails.
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", device);
                var state = device.State;
                // Validate(false) runs only after Invalidate returns true, so at most one failure
                // line is printed per device. A failed invalidation leaves validation unattempted.
                if( !state.Invalidate() )
                {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                }
                else if( !state.Validate(false) )
                {
                    Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }
    }
}
