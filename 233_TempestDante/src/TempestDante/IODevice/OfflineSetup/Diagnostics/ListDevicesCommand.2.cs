/*
 * Provides the "Devices" command, which prints offline device configurations as a table. Execute
 * starts from every configuration that IConfiguresOfflineDevices exposes and narrows that set with
 * the optional placeholder and contract filters. It then hands the result and the verbose flag to
 * OfflineDeviceTabulator.Print. The class does not derive from OfflineSetupCommandBase and gets
 * its dependency through an importing constructor.
 */
extern alias TempestDante_IODevice_OfflineSetup;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class ListDevicesCommand : IOfflineSetupCommand
    {
        /// <summary>
        /// These long argument names declare the switches in BuildCmd and read them back in
        /// Execute, so the two uses must stay identical. Their short forms are 'v', 'p' and 'c'.
        /// </summary>
        private const string VerboseArgument = "verbose";
        private const string EmptyArgument  = "empty";
        private const string ContractArgument  = "contract";

        private readonly IConfiguresOfflineDevices offlineDevices;

        [ImportingConstructor]
        private ListDevicesCommand(IConfiguresOfflineDevices offlineDevices)
        {
            this.offlineDevices = offlineDevices;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("Devices",
                           "Prints information about Dante device assignments.",
                           Execute,
                           new SwitchArgument('v',
                                              VerboseArgument,
                                              "Print verbose information rather than a summary."),
                           new SwitchArgument('p',
                                              EmptyArgument,
                                              "Filter by only those that are placeholder devices, i.e. not networked."),
                           new SwitchValueArgument('c',
                                                   ContractArgument,
                                                   "Filter by those that have a specified device contract."));
        }

        private void Execute(UserArgumentValues args)
        {
            string                                contract;
            bool                                  bVerbose = args.ArgumentIsPresent(VerboseArgument);
            // The Where filters below stack lazily on this sequence, and nothing is enumerated
            // until the tabulator walks it.
            IEnumerable<ISpecifiesOfflineDevice> devices  = offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();

            // With the -p switch, only configurations whose IsNetworked is false remain.
            if (args.ArgumentIsPresent(EmptyArgument))
                devices = devices.Where(ioc => !ioc.IsNetworked);

            // The contract match is a case-insensitive substring test on the classification name.
            // For example, a value of "amp" keeps a device whose classification is named "Amp8",
            // because "amp8" contains "amp". If both filters are given, a device must pass both.
            if (args.GetValueForArgument(ContractArgument,
                                         out contract))
                devices = devices.Where(ioc => ioc.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contract.ToLower()));

            OfflineDeviceTabulator.Print(devices, bVerbose);
        }
    }
}
