/*
 * Implements the Devices diagnostic command, which prints devices known to the browser. Execute
 * picks either the valid or the invalidated set. It then narrows that set with optional name,
 * device-ID and Dante-enabled filters, each wrapping the previous sequence lazily, so nothing is
 * evaluated until the final sort and ToArray. The sorted array goes to DevicesPrinter, with the
 * verbose switch choosing the level of detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class CommandDevices : Browsing.Command
    {
        /// <summary>
        /// These argument names are used both to declare the arguments in Cmd and to look up their
        /// values in Execute, so the two must stay identical.
        /// </summary>
        const string NameArg = "name";
        const string DeviceIdArg = "deviceId";
        const string AllArg = "all";
        const string VerboseArg = "verbose";
        const string InvalidatedArg = "invalidated";


        /// <summary>
        /// Builds a new Cmd on every read, binding this instance's Execute as the handler.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd(   
                    "Devices",
                    "Print information about devices discovered on the Dante network",
                    Execute,
                    new OptionalArgument(
                        NameArg, 
                        "Partial or whole device name to filter by (case insensitive)."
                        ),
                    new SwitchValueArgument(
                        'd', 
                        DeviceIdArg, 
                        "Partial or whole device ID to filter by (case insensitive on hex characters)."
                        ),
                    new SwitchArgument(
                        'a', 
                        AllArg, 
                        "All devices (not just Dante-enabled)."
                        ),
                    new SwitchArgument(
                        'v', 
                        VerboseArg, 
                        "Display verbose information about devices."
                        ),
                    new SwitchArgument(
                        'i', 
                        InvalidatedArg,
                        "Invalidated devices, i.e. once valid but since reported missing by the browser."
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            IEnumerable<Device> devices;
            if ( args.ArgumentIsPresent( InvalidatedArg ) )
            {
                Console.WriteLine( "Filtering by invalidation status." );
                devices = Device.GetAllInvalidatedDevices();
            }
            else
            {
                devices = Device.GetAllValidDevices();
            }

            // Matching is a substring test on lowercased text, so a filter of "Ab" becomes "ab"
            // and matches a device named "StudioAB-1".
            if ( args.GetValueForArgument( NameArg, out string name ) )
            {
                var nameFilter = name.ToLower( );
                Console.WriteLine( 
                    "Filtering by device name \"{0}\".", nameFilter 
                    );
                devices = devices.Where( device => device.Name.ToLower( ).Contains( nameFilter ) );
            }

            if ( args.GetValueForArgument( DeviceIdArg, out string deviceId ) )
            {
                var deviceIdFilter = deviceId.ToLower( );
                Console.WriteLine(
                    "Filtering by partial device ID \"{0}\".", deviceIdFilter 
                    );
                // Devices whose ID cannot be obtained, where SafelyGetDeviceId returns null, are
                // excluded whenever an ID filter is given.
                devices = devices.Where( device =>
                {
                    var id = device.SafelyGetDeviceId( );
                    return id != null && id.ToString( ).ToLower( ).Contains( deviceIdFilter );
                } );
            }

            // Devices that are not Dante-enabled are dropped unless the all switch is present, and
            // this applies to the invalidated set too.
            if (!args.ArgumentIsPresent( AllArg ) )
            {
	            devices = devices.Where( x => x.IsDanteEnabled );
            }

            var verbose = args.ArgumentIsPresent( VerboseArg );
	        // ToArray forces the deferred filters once, so the printer receives a fixed snapshot
	        // ordered by name.
	        Browsing.DevicesPrinter.PrintDevices( devices.OrderBy( x => x.Name, NaturalSortComparer.Ascending ).ToArray(), verbose );
        }
    }
}
