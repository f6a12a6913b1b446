using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace DualDomainRouting
{
    /// <summary>
    /// A holder of important conditions for the dual-domain routing devices listing command.
    /// </summary>
    internal sealed class ServerSetConditionSet
    {
        /// <summary>
        /// The requested verbosity indication argument key.
        /// </summary>
        private const string VerboseArgumentKey = "verbose";

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerSetConditionSet"/> class.
        /// </summary>
        public ServerSetConditionSet()
        {
        }

        /// <summary>
        /// Gets the dual-domain routing devices listing command.
        /// </summary>
        public CmdBase PublishAssistant
        {
            get
            {
                // The arguments and command are built anew on every property read.
                var arguments = new Argument[]
                {
                    new SwitchArgument('v', VerboseArgumentKey, "Display verbose information rather than a summary.")
                };

                return new Cmd(
                    "Devices",
                    "List configured devices.",
                    this.ListDevices,
                    arguments);
            }
        }

        /// <summary>
        /// Lists the current dual-domain routing endpoint devices or optionally detailed device
        /// information.
        /// </summary>
        /// <param name="arguments">
        /// The command arguments.
        /// </param>
        private void ListDevices(UserArgumentValues arguments)
        {
            var devices = ConfiguredDevicesReporter.ConfiguredDevices;
            // An empty list prints a message instead of calling the printer.
            if (devices.Count == 0)
            {
                Console.WriteLine("No DDR devices configured.");
                return;
            }

            // Verbose output when the "verbose" switch is present, otherwise a summary.
            DanteDeviceDriversPrinter.Print(
                devices,
                arguments.ArgumentIsPresent(VerboseArgumentKey));
        }
    }
}
