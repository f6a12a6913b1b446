/*
 * Exports a command that forces devices to revalidate, optionally only those whose name contains a
 * fragment, ignoring case. For each selected device, Execute logs a warning to the device's trace
 * source and prints a line. It then calls Invalidate followed by Validate(false) on the device's
 * state object and reports each failure on the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RevalidateCommand : Command
    {
        private const string DeviceNameArgument = "device name";

        private readonly ILooksUpDevices devicesLookup;

        [ImportingConstructor]
        private RevalidateCommand(ILooksUpDevices devicesLookup)
        {
            this.devicesLookup = devicesLookup;
        }

        public override CmdBase BuildCmd => new Cmd(
            "REVALIDATE",
            "Revalidates device(s) by requesting a bulk status update.",
            Execute,
            new OptionalArgument(DeviceNameArgument, "Device name fragment to filter results by (case insensitive).")
        );

        private void Execute(UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = this.devicesLookup.AllDevices.AsEnumerable();


            if (arguments.GetValueForArgument(DeviceNameArgument, out filter.nameFragment))
            {
                // ToArray evaluates the filter once before the loop; with no fragment, every known
                // device is revalidated.
                devices = devices.Where(filter.Matches).ToArray();
            }

            // If nothing matches, the loop does not run and nothing is printed.
            foreach (RenraTroDevice device in devices)
            {
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                System.Console.WriteLine(@"Revalidating {0}.", device);

                IValidatesState stateOperations = device.State;

                // Validation runs only after a successful invalidation; a failed Invalidate skips
                // Validate for that device and moves on.
                if (!stateOperations.Invalidate())
                {
                    System.Console.WriteLine(@"Failed to invalidate {0}.", device);
                    continue;
                }

                // A failure here is reported but does not stop the loop over the remaining
                // devices.
                if (!stateOperations.Validate(false))
                {
                    System.Console.WriteLine(@"Failed to validate {0}.", device);
                }
            }
        }

        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            public DeviceNameFilter()
            {
            }

            internal bool Matches(RenraTroDevice device)
            {
                // Ordinal, case-insensitive search, so "ABC" matches "xabcx".
                return device.Name.IndexOf(this.nameFragment, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }
}
