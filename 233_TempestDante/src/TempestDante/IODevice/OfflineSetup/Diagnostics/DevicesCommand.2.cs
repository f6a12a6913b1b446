/*
 * Registers the Devices command, which lists offline device configurations as a table. Execute
 * starts from every configuration held by the injected IConfiguresOfflineDevices and narrows the
 * sequence with optional filters. It then hands the result to OfflineDevicePrinter and passes the
 * verbose switch through.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        /// <summary>
        /// These are the long names of the switches. BuildCmd gives them the short forms v, p and
        /// c.
        /// </summary>
        private const string VerboseArgument = "verbose";

        private const string EmptyArgument = "empty";

        private const string ContractArgument = "contract";

        private readonly IConfiguresOfflineDevices offlineDevices;

        [ImportingConstructor]
        private DevicesCommand(IConfiguresOfflineDevices offlineDevices)
        {
            this.offlineDevices = offlineDevices;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("Devices", "Prints information about Dante device assignments.", Execute, new SwitchArgument('v', VerboseArgument, "Print verbose information rather than a summary."),
            new SwitchArgument('p', EmptyArgument, "Filter by only those that are placeholder devices, i.e. not networked."),
            new SwitchValueArgument('c', ContractArgument, "Filter by those that have a specified device contract."));
        }

        private void Execute(UserArgumentValues args)
        {
            var verbose = args.ArgumentIsPresent(VerboseArgument);
            // AsEnumerable lets the optional filters be chained as lazy Where clauses. They run
            // only when the printer enumerates the sequence.
            var devices = this.offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();
            if (args.ArgumentIsPresent(EmptyArgument))
            {
                devices = devices.Where(device => !device.IsNetworked);
            }
            if (args.GetValueForArgument(ContractArgument, out string contract))
            {
                // This is a case-insensitive substring match on the classification name. For
                // example, contract "amp" keeps a device whose classification is named "Amp8". It
                // can be combined with the placeholder filter.
                devices = devices.Where(device => device.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contract.ToLower()));
            }
            OfflineDevicePrinter.Print(devices, verbose);
        }
    }
}
