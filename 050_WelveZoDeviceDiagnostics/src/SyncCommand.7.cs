/*
 * Implements the SYNC console command, which pushes unsynchronised parameter states out to
 * devices. SelectDevices returns a lazy query over the registry, narrowed by an optional name
 * fragment. SynchroniseDevices runs that query once and keeps only devices whose Synchroniser
 * reports not synchronised. It then calls Synchronise on each, tracing a warning and printing
 * progress and any failure.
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
    internal sealed class SyncCommand : Command
    {
        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            internal bool Matches(RenraTroDevice device)
            {
                // string.Contains is ordinal and case-sensitive here, unlike the other commands'
                // filters: "pump" does not match "MainPump".
                return device.Name.Contains(this.nameFragment);
            }

        }


        private const string DeviceNameArgument = "deviceName";

        public override PRIRORA.CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd(
                    "SYNC",
                    "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
                    Execute,

                    new OptionalArgument(
                        DeviceNameArgument,
                        "Full or partial name of the device(s) to be synchronised; omit to target all known devices."
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            SynchroniseDevices(SelectDevices(arguments));
        }

        private IEnumerable<RenraTroDevice> SelectDevices(UserArgumentValues arguments)
        {
            DeviceNameFilter nameFilter = new DeviceNameFilter();
            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable<RenraTroDevice>();

            if (arguments.GetValueForArgument(DeviceNameArgument, out nameFilter.nameFragment))
            {

                // Not materialised, so the filter runs only when SynchroniseDevices enumerates the
                // query.
                devices = devices.Where(nameFilter.Matches);
            }

            return devices;
        }

        private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
        {
            // ToArray snapshots which devices were unsynchronised at this moment; no device is
            // re-checked after earlier ones synchronise.
            RenraTroDevice[] deviceSynchroniserQueue = devices.Where(device => !device.Synchroniser.IsSynchronised).ToArray();

            // Printed both when the name matches no device and when every matching device is
            // already synchronised.
            if (deviceSynchroniserQueue.Length == 0)
            {

                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach (RenraTroDevice device in deviceSynchroniserQueue)
            {
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Synchronising via command line.");

                // Built once so the progress and failure lines name the device identically; a null
                // Context formats as empty parentheses.
                string deviceIdContextString = string.Format("{0} ({1})", device.Name, device.Context);

                Console.WriteLine("Synchronising {0}.", deviceIdContextString);

                var synchroniser = device.Synchroniser;
                if (!synchroniser.Synchronise())
                {
                    Console.WriteLine("Failed to synchronise {0}.", deviceIdContextString);
                }
            }
        }
    }
}
