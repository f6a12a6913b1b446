/*
 * Registers a console command that pushes unsynchronised parameter states out to devices.
 * SelectDevices returns a deferred sequence from the registry, narrowed by an optional name
 * fragment. SynchroniseDevices enumerates it once, keeping only devices whose synchroniser reports
 * them as not synchronised. It then traces, prints and calls Synchronise on each kept device,
 * reporting any that fail.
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
    internal sealed class SyncCommand : Command
    {
        public override CmdInterp.CmdBase BuildCmd => new CmdInterp.Cmd(
            "SYNC",
            "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
            Execute,
            new CmdInterp.OptionalArgument(DeviceNameArgument, "Full or partial name of the device(s) to be synchronised; omit to target all known devices."));

        private void Execute(CmdInterp.UserArgumentValues arguments)
        {
            SynchroniseDevices(SelectDevices(arguments));
        }

        private IEnumerable<RenraTroDevice> SelectDevices(CmdInterp.UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();
            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();

            if (arguments.GetValueForArgument(DeviceNameArgument, out filter.NameFragment))
            {
                // This query stays deferred, so the name match only runs when SynchroniseDevices
                // enumerates the sequence.
                devices = devices.Where(filter.Matches);
            }

            return devices;
        }

        private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
        {
            // ToArray runs the deferred name filter and the IsSynchronised check once, so the set
            // of devices is fixed before the loop starts changing their state.
            RenraTroDevice[] unsynchronised = devices.Where(device => !device.Synchroniser.IsSynchronised).ToArray();

            // An empty result covers both no matching name and every match already synchronised;
            // the same message is printed for both.
            if (unsynchronised.Length == 0)
            {
                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach (RenraTroDevice device in unsynchronised)
            {
                device.TraceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Synchronising via command line.");

                // The description is built once and reused by the start and failure lines; a null
                // Context formats as an empty string inside the parentheses.
                string description = string.Format("{0} ({1})", device.Name, device.Context);

                Console.WriteLine("Synchronising {0}.", description);

                if (!device.Synchroniser.Synchronise())
                {
                    Console.WriteLine("Failed to synchronise {0}.", description);
                }
            }
        }

        private sealed class DeviceNameFilter
        {
            public string NameFragment;

            /// <summary>
            /// string.Contains is ordinal and case-sensitive, so unlike the other commands' name
            /// filters "pump" does not match a device named "Pump1".
            /// </summary>
            internal bool Matches(RenraTroDevice device) => device.Name.Contains(NameFragment);
        }

        const string DeviceNameArgument = "deviceName";
    }
}
