/*
 * Registers a console command that revalidates devices, either all of them or those whose name
 * contains an optional case-insensitive fragment. For each device it writes a warning trace event
 * and a console line. It then calls Invalidate on the device's state controller and, only if that
 * succeeds, Validate(false), printing which of the two steps failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RevalidateCommand : Command
    {
        public override CmdInterp.CmdBase BuildCmd => new CmdInterp.Cmd(
            "REVALIDATE",
            "Revalidates device(s) by requesting a bulk status update.",
            Execute,
            new CmdInterp.OptionalArgument(DeviceNameArgument, "Device name fragment to filter results by (case insensitive)."));

        private void Execute(CmdInterp.UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();
            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            if (arguments.GetValueForArgument(DeviceNameArgument, out filter.NameFragment))
            {
                // ToArray fixes the selection once before the loop walks it.
                devices = devices.Where(filter.Matches).ToArray();
            }

            foreach (RenraTroDevice device in devices)
            {
                // The event is written at Warning level to the device's own trace source before
                // any state change, so its log shows that the revalidation came from the command
                // line.
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", device);
                IValidatesState stateController = device.State;

                // Validate is skipped when Invalidate fails, so at most one failure line is
                // printed per device.
                if (!stateController.Invalidate())
                {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                }
                else if (!stateController.Validate(false))
                {
                    Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }

        private sealed class DeviceNameFilter
        {
            public string NameFragment;

            /// <summary>
            /// IndexOf with OrdinalIgnoreCase treats "pump" and "PUMP" alike, so the fragment can
            /// match anywhere in the name regardless of case.
            /// </summary>
            internal bool Matches(RenraTroDevice device) => device.Name.IndexOf(NameFragment, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        const string DeviceNameArgument = "device name";
    }
}
