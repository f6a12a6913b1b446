/*
 * Console command Devices, which lists offline device configurations. It gets the configuration
 * store through its importing constructor and does not derive from
 * OfflineConfigurationCommandBase. Execute starts from every configuration, then narrows the
 * sequence with the optional placeholder switch and the optional contract filter. It passes the
 * result, together with the verbose switch, to ConfigurationTabulation.Print.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ListDevicesCommand : IOfflineSetupCommand
    {
        private const string VerboseArg = "verbose";
        private const string EmptyArg = "empty";
        private const string ContractArg = "contract";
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
                           new SwitchArgument('v', VerboseArg, "Print verbose information rather than a summary."),
                           new SwitchArgument('p', EmptyArg, "Filter by only those that are placeholder devices, i.e. not networked."),
                           new SwitchValueArgument('c', ContractArg, "Filter by those that have a specified device contract."));
        }

        /// <summary>
        /// Both filters are lazy Where calls, so they run only when Print enumerates the sequence,
        /// and a configuration must pass both when both are given.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            string contract;
            bool verbose = args.ArgumentIsPresent(VerboseArg);

            var configurations = offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();
            if (args.ArgumentIsPresent(EmptyArg))
                configurations = configurations.Where(c => !c.IsNetworked);
            // The match is a case-insensitive substring test on the contract's classification
            // name. For example, "-c amp" keeps a configuration whose classification is named
            // "Amplifier".
            if (args.GetValueForArgument(ContractArg, out contract))
                configurations = configurations.Where(c => c.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contract.ToLower()));
            ConfigurationTabulation.Print(configurations, verbose);
        }
    }
}
