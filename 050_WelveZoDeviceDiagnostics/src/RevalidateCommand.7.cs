/*
 * Implements the REVALIDATE console command, which forces each selected device back through
 * validation. Execute narrows the registry by an optional case-insensitive name fragment. For
 * every remaining device it writes a warning trace and invalidates the device's state; only if
 * that succeeds does it call Validate(false). It prints a message when either step fails.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RevalidateCommand : Command
    {
        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            internal bool Matches(RenraTroDevice device)
            {
                // Ordinal, case-insensitive search; "pump" matches "MainPump".
                return device.Name.IndexOf(this.nameFragment, StringComparison.OrdinalIgnoreCase) >= 0;
            }

        }


        private const string DeviceNameArgument = "device name";

        public override PRIRORA.CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd(
                    "REVALIDATE",
                    "Revalidates device(s) by requesting a bulk status update.",
                    Execute,

                    new OptionalArgument(
                        DeviceNameArgument,
                        "Device name fragment to filter results by (case insensitive)."
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            DeviceNameFilter nameFilter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable<RenraTroDevice>();
            // With no fragment, every registered device is revalidated; a fragment that matches
            // nothing produces no output at all.
            if (arguments.GetValueForArgument(DeviceNameArgument, out nameFilter.nameFragment))
            {
                devices = devices.Where(nameFilter.Matches).ToArray();
            }

            foreach (RenraTroDevice device in devices)
            {
                // The trace is written before the attempt, so the log records the request even
                // when both steps fail.
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", device);
                IValidatesState validationManager = device.State;
                // The else-if makes Validate depend on Invalidate: a failed invalidation skips
                // validation and reports only that first failure.
                if (!validationManager.Invalidate())
                {
                    Console.WriteLine("Failed to invalidate {0}.", device);
                }
                else if (!validationManager.Validate(false))
                {
                    Console.WriteLine("Failed to validate {0}.", device);
                }
            }
        }
    }
}
