/*
 * Defines the SYNC console command, which is exported as a Command. SelectDevices builds a lazy
 * query over the registry's RenraTroDevices, optionally filtered by name. Synchronise then drops
 * devices that are already synchronised and takes a snapshot of the rest. It reports when nothing
 * is left, and otherwise calls each device's Synchroniser in turn, reporting any failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class SyncCommand: Command
    {
        #region constants
        /// <summary>
        /// The same key declares the argument and reads its value.
        /// </summary>
        private const String DeviceNameArgument	= "deviceName";
        #endregion

        #region Command functions
        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("SYNC", "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
                               Sync,
                               new OptionalArgument(DeviceNameArgument, "Full or partial name of the device(s) to be synchronised; omit to target all known devices.")
                        );
            }
        }

        void Sync(UserArgumentValues args)
        {
            Synchronise(SelectDevices(args));
        }
        #endregion

        #region methods
        IEnumerable<RenraTroDevice> SelectDevices(UserArgumentValues args)
        {
            string nameFilter;
            var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().AsEnumerable();
            
            if (args.GetValueForArgument(DeviceNameArgument, out nameFilter))
            {
                // Contains is case-sensitive, unlike REVALIDATE's filter, so "mix" does not select
                // "Mixer-2". The query stays lazy until Synchronise enumerates it.
                devices = devices.Where(d => d.Name.Contains(nameFilter));
            }
            return devices;
        }

        static void Synchronise(IEnumerable<RenraTroDevice> devices)
        {
            // ToArray reads IsSynchronised once per device, before any device is synchronised. An
            // empty array covers both no name match and every device already in sync.
            var devs = devices.Where (d => d.Synchroniser.IsSynchronised == false ).ToArray();
            if (devs.Length == 0)
            {
                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach (var device in devs)
            {
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Synchronising via command line.");

                // The label adds the context to the name, so devices that share a name can still
                // be told apart in the output.
                string label = String.Format("{0} ({1})", device.Name, device.Context);
                Console.WriteLine("Synchronising {0}.", label);

                // A failed device is reported, and the loop goes on with the remaining devices.
                if (device.Synchroniser.Synchronise() == false)
                {
                    Console.WriteLine("Failed to synchronise {0}.", label);
                }
            }
        }
        #endregion
    }
}
