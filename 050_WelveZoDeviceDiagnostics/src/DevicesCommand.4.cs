/*
 * Registers the Devices console command, which prints either a summary of registered devices or a
 * per-device listing of their components. Execute narrows the registry by an optional
 * case-insensitive name fragment and then branches on the -c switch. Without it, devices are
 * sorted in natural name order and handed to DevicesPrinter. With it, PrintComponents applies
 * channel, parameter-id and state filters to each device's component lookup and passes the
 * components that remain to DeviceComponentsPrinter. The verbose switch reaches both printers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.UtilsLib;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [ Export ( typeof ( Command ) ) ]
    internal sealed class DevicesCommand : Command
    {
        private const string DeviceNameArgument = "device name";
        private const string NumberArgument = "number";
        private const string OfflinePendingArgument = "offline pending";
        private const string ContractuallyValidArgument = "contractually valid";
        private const string UnsyncedArgument = "unsync'd";
        private const string VerboseArgument = "verbose";
        private const string ComponentsArgument = "components";
        /// <summary>
        /// Value for the -c switch that means every component; PrintComponents skips the id filter
        /// when the fragment equals "*".
        /// </summary>
        private const string AllComponents = "*";


        public DevicesCommand()
        {
        }


        public override CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new CmdInterp.Cmd ( "Devices" ,
                                           "Print information about all known devices that implement PRIRORA ConMon Protocol." ,
                                           Execute ,
                                           new CmdInterp.OptionalArgument ( DeviceNameArgument , "Optional device name fragment to filter results by (case insensitive)." ) ,
                                           new CmdInterp.OptionalArgument ( NumberArgument , "Optional channel number/index to filter by." ) ,
                                           new CmdInterp.SwitchValueArgument ( 'c' ,
                                                                               ComponentsArgument ,
                                                                               "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components." ,
                                                                               AllComponents ) ,
                                           new CmdInterp.SwitchArgument ( 'o' , OfflinePendingArgument , "Filters by device components that have offline pending states." ) ,
                                           new CmdInterp.SwitchArgument ( 't' , ContractuallyValidArgument , "Filters by device components that are included in the resolved contract." ) ,
                                           new CmdInterp.SwitchArgument ( 'u' , UnsyncedArgument , "Filters by device components for which the state is not sync'd." ) ,
                                           new CmdInterp.SwitchArgument ( 'v' , VerboseArgument , "Print verbose information instead of summaries." ) );
            }
        }


        private void Execute ( CmdInterp.UserArgumentValues arguments )
        {
            DeviceNameFilter filter = new DeviceNameFilter ();

            IEnumerable<RenraTroDevice> devices = DeviceRegistry.PublicInstance.AllDevices.AsEnumerable ();

            if ( arguments.GetValueForArgument ( DeviceNameArgument , out filter.nameFragment ) )
            {
                // ToArray materialises the filtered devices once, so both branches below enumerate
                // a fixed snapshot.
                devices = devices.Where ( filter.Matches ).ToArray ();
            }

            if ( arguments.GetValueForArgument ( ComponentsArgument , out string componentIdFragment ) )
            {
                // The number argument and the -o, -t and -u switches are read only in this branch;
                // in summary mode they have no effect.
                PrintComponents ( devices , arguments , componentIdFragment );
            }
            else
            {
                DevicesPrinter.Print ( devices.OrderBy ( d => d.Name , NaturalSortComparer.Ascending ) , arguments.ArgumentIsPresent ( VerboseArgument ) );
            }
        }


        private static void PrintComponents ( IEnumerable<RenraTroDevice> devices , CmdInterp.UserArgumentValues arguments , string componentIdFragment )
        {
            ComponentFilter filter = new ComponentFilter ();
            filter.idFragment = componentIdFragment;

            bool verbose = arguments.ArgumentIsPresent ( VerboseArgument );
            // filter.channel is meaningful only when this returns true; otherwise every channel is
            // kept and the field is ignored.
            bool hasChannelFilterValue = arguments.GetInt32ValueForArgument ( NumberArgument , out filter.channel );
            filter.offlinePending = arguments.ArgumentIsPresent ( OfflinePendingArgument );
            filter.contractuallyValid = arguments.ArgumentIsPresent ( ContractuallyValidArgument );
            filter.unsynced = arguments.ArgumentIsPresent ( UnsyncedArgument );

            foreach ( RenraTroDevice device in devices )
            {
                string name = device.Name;
                Dictionary<ComponentId , RenraTroDeviceComponent> componentsById = device.ComponentLookup.ComponentsById;
                IEnumerable<RenraTroDeviceComponent> source;
                if ( hasChannelFilterValue )
                {
                    // The channel test reads the dictionary key, so it filters on
                    // ComponentId.Channel and not on anything held by the component itself.
                    source = from kvp in componentsById
                             where filter.MatchesChannel ( kvp )
                             select kvp.Value;
                }
                else
                {
                    source = componentsById.Values;
                }

                // Id filtering runs on the channel-filtered array; with "*" that array is kept
                // whole.
                RenraTroDeviceComponent [] components = source.ToArray ();
                if ( filter.idFragment != "*" )
                {
                    components = components.Where ( filter.MatchesId ).ToArray ();
                }

                // This message covers only the channel and id filters; a device whose components
                // are all removed by the -o, -t or -u switches prints nothing at all.
                if ( components.Length == 0 )
                {
                    Console.WriteLine ( "Device \"{0}\" has no components as specified.\n" , name );
                }
                else
                {
                    // The three state filters are combined with AND; each passes everything when
                    // its switch is absent, so with no switches components2 holds the same
                    // components as components.
                    RenraTroDeviceComponent [] components2 =
                            (from c in components
                             where filter.MatchesOfflinePending ( c )
                             where filter.MatchesContractuallyValid ( c )
                             where filter.MatchesUnsynced ( c )
                             select c).ToArray ();

                    if ( components2.Length != 0 )
                    {
                        // Casting Context to object lets ?? fall back to the string "no context"
                        // when Context is null, whatever Context's own type is.
                        Console.WriteLine ( "Components of {0} ({1}):\n" , name ,
                                            (object) device.Context ??
                                            "no context" );
                        DeviceComponentsPrinter.Print ( components2 , verbose );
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
                // Both sides are lowercased, so the fragment "PUMP" matches a device named
                // "MainPump1".
                return device.Name.ToLower ().Contains ( this.nameFragment.ToLower () );
            }
        }


        private sealed class ComponentFilter
        {
            /// <summary>
            /// Set only by GetInt32ValueForArgument and read only when a channel value was
            /// obtained.
            /// </summary>
            public int channel;
            public string idFragment;
            public bool offlinePending;
            public bool contractuallyValid;
            public bool unsynced;


            public ComponentFilter()
            {
            }


            internal bool MatchesChannel ( KeyValuePair < ComponentId , RenraTroDeviceComponent > entry )
            {
                return entry.Key.Channel == this.channel;
            }


            internal bool MatchesId ( RenraTroDeviceComponent component )
            {
                ComponentId c = component.Id;
                ParameterId parameterId = c.ParameterId;
                // Only the text of the parameter id is searched, not the channel. For example, the
                // fragment "Gain" matches any ParameterId whose ToString contains "gain" in any
                // case.
                return parameterId.ToString ().ToLower ().Contains ( idFragment.ToLower () );
            }


            /// <summary>
            /// Each of the three state predicates returns true when its switch is off, so an absent
            /// switch removes nothing.
            /// </summary>
            internal bool MatchesOfflinePending ( RenraTroDeviceComponent component )
            {
                return ! offlinePending || component.HasOfflineRequestedState;
            }


            internal bool MatchesContractuallyValid ( RenraTroDeviceComponent component )
            {
                return ! contractuallyValid || component.IsContractuallyValid;
            }


            internal bool MatchesUnsynced ( RenraTroDeviceComponent component )
            {
                // Keeps components whose state is not synchronised, the inverse of
                // StateIsSynchronised.
                return ! unsynced || ! component.StateIsSynchronised;
            }
        }
    }
}
