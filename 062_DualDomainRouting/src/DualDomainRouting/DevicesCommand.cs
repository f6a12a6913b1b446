/*
 * Defines the Devices console command, which reads the configured devices list and either prints a
 * notice when it is empty or hands the list to a tabular printer, with verbosity taken from an
 * optional -v switch.
 */
namespace DualDomainRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.DualDomainRouting.Reporting;

    /// <summary>
    /// Provides the command that lists the configured DDR devices.
    /// </summary>
    internal sealed class DevicesCommand
    {
        /// <summary>
        /// Serves both as the switch's long name and as the key looked up in Execute, so the two
        /// always match.
        /// </summary>
        private const string verbose = "verbose";

        /// <summary>
        /// Gets a command to display configured devices.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                // Builds a new command object on every read, and Init reads it once while
                // registering.
                return new Cmd(
                    "Devices",
                    "List configured devices.",
                    Execute,
                    new SwitchArgument(
                        'v',
                        verbose,
                        "Display verbose information rather than a summary."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var configuredDevices = ConfiguredDevicesReporter.ConfiguredDevices;
            // The empty check comes first, so an empty list gives a one-line notice instead of
            // being passed to the printer.
            if (configuredDevices.Count == 0)
            {
                System.Console.WriteLine("No DDR devices configured.");
                return;
            }

            // ArgumentIsPresent is true only when the user supplied the verbose switch.
            DanteDeviceDriversPrinter.Print(configuredDevices, args.ArgumentIsPresent(verbose));
        }
    }
}
