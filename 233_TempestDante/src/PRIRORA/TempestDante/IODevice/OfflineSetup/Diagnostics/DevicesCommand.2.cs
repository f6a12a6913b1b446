/*
 * Adds a Devices console command that lists offline device configurations in a table. It starts
 * from every configuration held by the injected service and applies optional filters that the user
 * selects with switches. The filtered sequence is passed to OfflineDeviceTable.Print, with a flag
 * that chooses between verbose and summary output.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        /// <summary>
        /// BuildCmd and PrintDevices both refer to these names, so the switch definitions and the
        /// lookups always use the same string.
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
            return new Cmd("Devices",
            "Prints information about Dante device assignments.",
            PrintDevices,
            new SwitchArgument('v', VerboseArgument, "Print verbose information rather than a summary."),
            new SwitchArgument('p', EmptyArgument, "Filter by only those that are placeholder devices, i.e. not networked."),
            new SwitchValueArgument('c', ContractArgument, "Filter by those that have a specified device contract."));
        }

        private void PrintDevices(UserArgumentValues args)
        {
            var verbose = args.ArgumentIsPresent(VerboseArgument);

            // AsEnumerable lets each filter reassign the variable. The Where calls are lazy, so
            // nothing is filtered until the tabulator enumerates the sequence.
            var devices = offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();

            // The filters combine as AND, so -p and -c together keep only non-networked devices
            // that also match the contract.
            if (args.ArgumentIsPresent(EmptyArgument))
                devices = devices.Where(device => !device.IsNetworked);

            // The match is a case-insensitive substring test, done by lowering both strings; for
            // example, "amp" would match a classification name "Amp8".
            if (args.GetValueForArgument(ContractArgument, out string contract))
                devices = devices.Where(device => device.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contract.ToLower()));

            OfflineDeviceTable.Print(devices, verbose);
        }
    }
}
