/*
 * Registers the SYNC console command, exported through MEF as a Command, which pushes
 * unsynchronised parameter states out to PRIRORA ConMon devices. Execute passes the result of
 * SelectDevices, a deferred query over the registry with an optional name filter, to
 * SynchroniseDevices. SynchroniseDevices keeps only devices whose Synchroniser reports them as not
 * synchronised and calls Synchronise on each.
 */
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using DeviceRegistry = PRIRORA.DanteDotNet.ConMon.DeviceRegistry;
using System.ComponentModel.Composition;
using System.Linq;
using System.Diagnostics;
using System;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class SyncCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceNameArgument = "deviceName";

        public SyncCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("SYNC", "Attempts to synchronise devices by pushing out any unsynchronised parameter states.", Execute,
                    new OptionalArgument(
                        DeviceNameArgument, "Full or partial name of the device(s) to be synchronised; omit to target all known devices.")
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            SyncCommand.SynchroniseDevices(this.SelectDevices(args));
        }

        private IEnumerable<RenraTroDevice> SelectDevices(UserArgumentValues args)
        {
            string nameFilter;
            IEnumerable<RenraTroDevice> renraTroDevices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().AsEnumerable();
            if (args.GetValueForArgument(SyncCommand.DeviceNameArgument, out nameFilter))
                renraTroDevices = renraTroDevices.Where(d => d.Name.Contains(nameFilter));
            return renraTroDevices;
        }

        private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
        {
            // The registry is enumerated once here; a device that becomes synchronised during the
            // loop is still processed, because the array is already fixed.
            RenraTroDevice[] array = devices.Where(d => !d.Synchroniser.IsSynchronised).ToArray();
            // This message also covers a name filter that matched no device, since that case is
            // not reported separately.
            if (array.Length == 0)
            {
                Console.WriteLine("No devices to synchronise.");
            }
            else
            {
                string str;
                foreach (var newDevice in array)
                {
                    newDevice.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Synchronising via command line.");
                    str = string.Format("{0} ({1})", newDevice.Name, newDevice.Context);
                    Console.WriteLine("Synchronising {0}.", str);
                    if (!newDevice.Synchroniser.Synchronise())
                        Console.WriteLine("Failed to synchronise {0}.", str);
                }
            }
        }
    }
}
