/*
 * Adds a "Devices" diagnostic command that lists the hosted Dante drivers, optionally narrowed by
 * a case-insensitive name fragment. The list is printed through DanteDeviceDriversPrinter, in
 * summary form or, with -v, in verbose form. BuildCmd declares the arguments under the same
 * constant names that Execute later uses to read the parsed values.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Implements a global Dante I/O device command that exposes a
    /// diagnostic/informational interface to DANTE Enabled devices found within the system.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class DevicesCommand : IDeviceCommand
    {

        #region Public Instance Methods

        public CmdBase BuildCmd()
        {
            return
                new Cmd(
                    "Devices",
                    "Print information about Dante IO device drivers.",
                    Execute,
                    new OptionalArgument(
                        NameArgument,
                        "Optional device name fragment to filter results by (case insensitive).",
                        new object[0]),
                    new SwitchArgument(
                        'v',
                        VerboseArgument,
                        "Display verbose information about Dante IO devices instead of a basic summary.",
                        new object[0]));
        }

		#endregion Public Instance Methods

        #region Private Member Functions

        /// <summary>
        /// The type filter drops non-Dante drivers among the hosted devices before any name test.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            var drivers =
                DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();

            if (args.GetValueForArgument(NameArgument, out string nameFragment))
            {
                // Both the fragment and each driver name are lowercased, so "amp" matches a driver
                // named "Stage-AMP-2".
                string filter = nameFragment.ToLower();
                drivers = drivers.Where(driver => driver.Name.ToLower().Contains(filter));
            }

            // Materialised once, so the empty test and the printout work on the same set of
            // drivers.
            var matches = drivers.ToArray();
            if (matches.Length == 0)
            {
                Console.WriteLine("No devices found.");
                return;
            }

            // Verbose output is chosen only by the switch being present, since the switch takes no
            // value.
            DanteDeviceDriversPrinter.Print(matches, args.ArgumentIsPresent(VerboseArgument));
        }

        #endregion Private Member Functions

        #region Private Constants

        private const string NameArgument = "name";
        private const string VerboseArgument = "verbose";

        #endregion Private Constants
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
