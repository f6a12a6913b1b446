/*
 * Exports a command that pushes unsynchronised parameter states out to devices. SelectDevices
 * builds a lazy sequence of all devices, narrowed by a name fragment when one is given.
 * SynchroniseDevices evaluates that sequence once and keeps only the devices whose Synchroniser
 * reports not synchronised. It then calls Synchronise on each of them, tracing a warning and
 * printing progress and any failure.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class SyncCommand : Command
    {
        private const string DeviceNameArgument = "deviceName";

        private readonly ILooksUpDevices devicesLookup;

        [ImportingConstructor]
        private SyncCommand(ILooksUpDevices devicesLookup)
        {
            this.devicesLookup = devicesLookup;
        }

        public override CmdBase BuildCmd => new Cmd(
            "SYNC",
            "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
            Execute,
            new OptionalArgument(DeviceNameArgument, "Full or partial name of the device(s) to be synchronised; omit to target all known devices.")
        );

        private void Execute(UserArgumentValues arguments)
        {
            SynchroniseDevices(SelectDevices(arguments));
        }

        private IEnumerable<RenraTroDevice> SelectDevices(UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();

            IEnumerable<RenraTroDevice> devices = this.devicesLookup.AllDevices.AsEnumerable();

            if (arguments.GetValueForArgument(DeviceNameArgument, out filter.nameFragment))
            {
                // Left lazy; nothing is enumerated until SynchroniseDevices calls ToArray.
                devices = devices.Where(filter.Matches);
            }

            return devices;
        }

        private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
        {
            // The snapshot is taken before any Synchronise call, so the loop works on a fixed set
            // even as devices change state.
            var unsynchronised = devices.Where(device => !device.Synchroniser.IsSynchronised).ToArray();

            // This covers both no name match and all matches already synchronised; the two cases
            // print the same message.
            if (unsynchronised.Length == 0)
            {
                System.Console.WriteLine(@"No devices to synchronise.");
                return;
            }

            foreach (RenraTroDevice device in unsynchronised)
            {
                device.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, @"Synchronising via command line.");

                // string.Format renders a null Context as empty text, leaving empty parentheses
                // after the name.
                var description = string.Format(@"{0} ({1})", device.Name, device.Context);
                System.Console.WriteLine(@"Synchronising {0}.", description);
                
                if (!device.Synchroniser.Synchronise())
                {
                    System.Console.WriteLine(@"Failed to synchronise {0}.", description);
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
                // Unlike the filters in the other commands, this Contains is ordinal and
                // case-sensitive: "pump" does not match "MainPump".
                return device.Name.Contains(this.nameFragment);
            }
        }
    }
}
