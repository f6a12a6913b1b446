/*
 * A shared, MEF-exported command named "Devices" that prints the devices the reporter lists as
 * configured. By default it prints a summary, and with the v/verbose switch it prints detail. The
 * reporter arrives through the importing constructor. Each read of Cmd builds a new Cmd object
 * with ListDevices bound as its handler.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.DualDomainRouting.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    internal sealed class GroupQueue : ICommand
    {
        #region Constants

        /// <summary>
        /// This one constant is both the switch's long name and the key that ListDevices checks
        /// for, which keeps the two matched.
        /// </summary>
        private const string _verbose = "verbose";

        #endregion

        #region Fields

        private readonly ConfiguredDevicesReporter _configuredDevicesReporter;

        #endregion

        #region Constructors

        [ImportingConstructor]
        private GroupQueue (ConfiguredDevicesReporter configuredDevicesReporter)
        {
            _configuredDevicesReporter = configuredDevicesReporter;
        }

        #endregion

        #region ICommand

        public CmdBase Cmd => new Cmd("Devices", "List configured devices.", ListDevices,
                                       new SwitchArgument('v', _verbose, "Display verbose information rather than a summary."));

        #endregion

        #region Private Methods

        private void ListDevices(UserArgumentValues userArgumentValues)
        {
            var configuredDevices = _configuredDevicesReporter.ConfiguredDevices;

            // An empty collection prints a fixed message and skips the printer entirely.
            if (configuredDevices.Count == 0)
                Console.WriteLine("No DDR devices configured.");
            else
                DanteDeviceDriversPrinter.Print(configuredDevices, userArgumentValues.ArgumentIsPresent(_verbose));
        }

        #endregion
    }
}
