/*
 * Registers the SYNC console command, which pushes unsynchronised parameter states out to devices
 * through each device's Synchroniser. GetTargets builds a lazy query over the registry, narrowed
 * by an optional name fragment. Synchronise evaluates that query once and keeps only the devices
 * whose Synchroniser reports that they are not synchronised. For each of these it traces a
 * warning, echoes the name and context, and calls Synchronise.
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
    [ Export ( typeof ( Command ) ) ]
    internal sealed class SyncCommand : Command
    {
        private const string DeviceNameArgument = "deviceName";


        public SyncCommand()
        {
        }


        public override CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new CmdInterp.Cmd ( "SYNC" ,
                                           "Attempts to synchronise devices by pushing out any unsynchronised parameter states." ,
                                           Execute ,
                                           new CmdInterp.OptionalArgument ( DeviceNameArgument , "Full or partial name of the device(s) to be synchronised; omit to target all known devices." ) );
            }
        }


        private void Execute ( CmdInterp.UserArgumentValues arguments )
        {
            Synchronise ( GetTargets ( arguments ) );
        }


        private IEnumerable<RenraTroDevice> GetTargets ( CmdInterp.UserArgumentValues arguments )
        {
            DeviceNameFilter filter = new DeviceNameFilter ();

            IEnumerable<RenraTroDevice> targets = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable ();
            if ( arguments.GetValueForArgument ( DeviceNameArgument , out filter.nameFragment ) )
            {
                // The query stays deferred here; the ToArray in Synchronise evaluates it, so the
                // registry and the filter's fragment are read at that point.
                targets = targets.Where ( filter.Matches );
            }

            return targets;
        }


        private static void Synchronise ( IEnumerable<RenraTroDevice> devices )
        {
            // Devices that are already synchronised are dropped before the loop, so they are
            // neither traced nor reported.
            RenraTroDevice [] unsynchronised = (from d in devices
                                                 where ! d.Synchroniser.IsSynchronised
                                                 select d).ToArray ();

            // This is reached both when nothing matched the fragment and when every matching
            // device is already synchronised.
            if ( unsynchronised.Length == 0 )
            {
                Console.WriteLine ( "No devices to synchronise." );
            }
            else
            {
                foreach ( RenraTroDevice item in unsynchronised )
                {
                    item.TraceSource.TraceEvent ( TraceEventType.Warning , 0 , "Synchronising via command line." );
                    string text = $"{item.Name} ({item.Context})";
                    Console.WriteLine ( "Synchronising {0}." , text );
                    // A failed call is reported but does not stop the loop over the remaining
                    // devices.
                    if ( ! item.Synchroniser.Synchronise () )
                    {
                        Console.WriteLine ( "Failed to synchronise {0}." , text );
                    }
                }
            }
        }


        private sealed class DeviceNameFilter
        {
            public string nameFragment;


            public DeviceNameFilter()
            {
            }


            internal bool Matches ( RenraTroDevice device )
            {
                // Unlike the filters in the other commands, this match is ordinal and
                // case-sensitive, so "pump" does not match "MainPump1".
                return device.Name.Contains ( this.nameFragment );
            }
        }
    }
}
