/*
 * Registers the REVALIDATE console command, exported through MEF as a Command, which puts selected
 * PRIRORA ConMon devices through an invalidate-then-validate cycle of their state. Execute selects
 * devices by name. For each one it logs a warning to the device's TraceSource, invalidates its
 * state, then validates it, and prints any failure.
 */
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.CmdInterp;
using System;
using DeviceRegistry = PRIRORA.DanteDotNet.ConMon.DeviceRegistry;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Device;
using System.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class RevalidateCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceNameArgument = "device name";

        public RevalidateCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("REVALIDATE", "Revalidates device(s) by requesting a bulk status update.", Execute,
                    new OptionalArgument(
                        RevalidateCommand.DeviceNameArgument, "Device name fragment to filter results by (case insensitive).")
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            string nameFilter;
            IEnumerable<RenraTroDevice> renraTroDevices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>();
            // Case-insensitive substring match; with no filter every PRIRORA ConMon device is
            // revalidated.
            if (args.GetValueForArgument(RevalidateCommand.DeviceNameArgument, out nameFilter))
                renraTroDevices = renraTroDevices.Where(d => d.Name.ToLower().Contains(nameFilter.ToLower())).ToArray();

            // Devices are handled one at a time; a failure on one device is only printed, and the
            // loop moves on to the next.
            foreach (var newDevice in renraTroDevices)
            {
                newDevice.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", newDevice);
                IValidatesState state = newDevice.State;
                // Validate is called only after Invalidate succeeds, so each device prints at most
                // one failure message.
                if (!state.Invalidate())
                    Console.WriteLine("Failed to invalidate {0}.", newDevice);
                else if (!state.Validate(false))
                    Console.WriteLine("Failed to validate {0}.", newDevice);
            }
        }
    }
}
