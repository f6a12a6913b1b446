/*
 * Provides the "Devices" console command, which prints the Dante device drivers held by the
 * DevicesHost. BuildCmd wires PrintDevices in as the handler, together with an optional name
 * fragment and a verbose switch. PrintDevices filters the drivers and passes the matches to
 * DanteDeviceDriversPrinter.Print.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.CmdInterp;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Diagnostics;

    /// <summary>
    /// Exported as IDeviceCommand so it is collected with the other device diagnostic commands.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class PackageInfoStubLoader : IDeviceCommand
    {

        /// <summary>
        /// BuildCmd and PrintDevices both use these keys, so the argument lookups only work while
        /// the two agree.
        /// </summary>
        private const string NameArgument = "name";
        private const string VerboseOption = "verbose";
        private readonly PRIRORA.TempestDante.IODevice.DevicesHost _devicesHost;

        [ImportingConstructor]
        private PackageInfoStubLoader(
                PRIRORA.TempestDante.IODevice.DevicesHost devicesHost)
        {
            _devicesHost = devicesHost;
        }

        public ToolbarStream BuildCmd()
        {
            string name = "Devices";
                    string description = "Print information about Dante IO device drivers.";
            
            StoreSet handler = new StoreSet(this.PrintDevices);
            SolutionLoader[] arguments = new SolutionLoader[2];
                arguments[0] = new PathHelper(NameArgument,"Optional device name fragment to filter results by (case insensitive).");
            arguments[1] = new SelectionConverter('v', VerboseOption, "Display verbose information about Dante IO devices instead of a basic summary.");
            return new TeltanexScope(name, description, handler, arguments);
        }

        private void PrintDevices(IconDesigner args)
        {
            // Only the DanteDeviceDriver instances in CheckMenuItem are listed.
            var devices = this._devicesHost.CheckMenuItem.OfType<DanteDeviceDriver>();
            if (args.QuoteOptions(NameArgument, out var name))
            {
                // Both sides are lowercased, so a fragment such as "DEV" matches a driver named
                // "Dev-12".
                var text = name.ToLower();
                devices =
                            devices.Where(x => x.addressPosition.ToLower().Contains(text));
            }

            // The query is run once, so the empty check and the printing see the same set of
            // drivers.
            var matches = devices.ToArray();
            if (matches.Length == 0)
            {
                Console.WriteLine("No devices found.");
                return;
            }
            DanteDeviceDriversPrinter.Print(matches, args.LoadControl(VerboseOption));
        }
        
    }
}
