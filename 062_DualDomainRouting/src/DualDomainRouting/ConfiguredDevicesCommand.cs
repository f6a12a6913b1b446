using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace DualDomainRouting
{
    /// <summary>
    /// Exposes a command for listing DDR devices configured on the Dante Domain Manager on the target.
    /// </summary>

    internal sealed class ConfiguredDevicesCommand
    {
        /// <summary>
        /// Gets the command for listing configured DDR devices.
        /// </summary>
        /// <value>The command for listing configured DDR devices.</value>
        public CmdBase Command =>
            new Cmd(
                "Devices", 
                "List configured devices.", 
                ListDevices, 
                new SwitchArgument('v', VerboseArgumentName, "Display verbose information rather than a summary."));

        private void ListDevices(UserArgumentValues argumentValues)
        {
            // The configured device list is read fresh on each invocation, so the output shows the
            // state at command time.
            var CollectionDevices = ConfiguredDevicesReporter.ConfiguredDevices;

            if (CollectionDevices.Count == 0)
            {
                // An empty configuration gets a message and returns, so the printer never receives
                // an empty list.
                Console.WriteLine("No DDR devices configured.");
                return;
            }

            // The verbose switch is looked up by its long name, so the constant must match the
            // name given to the SwitchArgument.
            DanteDeviceDriversPrinter.Print(CollectionDevices, argumentValues.ArgumentIsPresent(VerboseArgumentName));
        }


        #region Private/Internal Const Fields

        /// <summary>
        /// Shared between the argument declaration and the lookup in ListDevices, keeping the two
        /// in step.
        /// </summary>
        private const string VerboseArgumentName = "verbose";

        #endregion
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguredDevicesCommand" /> class.
        /// </summary>
        public ConfiguredDevicesCommand()
        {
        }
        #endregion
    }
}
