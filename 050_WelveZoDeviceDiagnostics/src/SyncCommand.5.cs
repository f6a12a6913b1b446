/*
 * Handles SYNC, which asks each selected device that is not yet synchronised to push out its
 * parameter states. GetTargetDevices builds a lazy, optionally name-filtered sequence.
 * SynchroniseDevices evaluates it, keeps devices whose Synchroniser reports not synchronised, and
 * calls Synchronise on each, printing a line per attempt and per failure.
 */
using System;
using System.Collections.Generic;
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
    internal sealed class SyncCommand : Command
    {
        private const String DeviceNameArgument = "deviceName";

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "SYNC",
                    "Attempts to synchronise devices by pushing out any unsynchronised parameter states.",
                    Execute,
                    new OptionalArgument(
                        DeviceNameArgument,
                        @"Full or partial name of the device(s) to be synchronised; omit to target all known devices."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            SynchroniseDevices(GetTargetDevices(args));
        }

        private IEnumerable<RenraTroDevice> GetTargetDevices(UserArgumentValues args)
        {
            String nameFragment;
            var devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable();
            if( args.GetValueForArgument(SyncCommand.DeviceNameArgument, out nameFragment) )
            {
                // Unlike the other commands, this Contains test is case-sensitive. The Where stays
                // deferred until SynchroniseDevices enumerates it.
                devices = devices.Where(d => d.Name.Contains(nameFragment));
            }

            return devices;
        }

        private static void SynchroniseDevices(IEnumerable<RenraTroDevice> devices)
        {
            // IsSynchronised is read once per device here, and the array keeps that result for the
            // loop below.
            var unsynchronised = devices.Where(d => !d.Synchroniser.IsSynchronised).ToArray();
            // The same message appears when no name matched and when every matched device is
            // already synchronised.
            if( unsynchronised.Length == 0 )
            {
                Console.WriteLine("No devices to synchronise."); return;
            }

            foreach( var device in unsynchronised )
            {
                device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Synchronising via command line.");
                // String.Format writes a null Context as an empty string, giving for example "Dev1
                // ()".
                var description = String.Format("{0} ({1})", device.Name, device.Context);
                Console.WriteLine("Synchronising {0}.", description);
                if( !device.Synchroniser.Synchronise() )
                {
                    Console.WriteLine("Failed to synchronise {0}.", description);
                }
            }
        }
    }
}
