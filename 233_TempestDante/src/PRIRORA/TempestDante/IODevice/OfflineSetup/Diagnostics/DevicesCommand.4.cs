/*
 * Lists offline device configurations as a console table, optionally narrowed by two filters.
 * Execute starts from every configuration held by the imported IConfiguresOfflineDevices service.
 * It chains one Where for the -p switch, which keeps only non-networked entries, and another for
 * the -c value, which keeps entries whose contract classification name contains the given text,
 * ignoring case. The result goes to OfflineDeviceTable.Print along with the -v flag. When both
 * filters are given, an entry must pass both to appear.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.Linq;

    using Implementation;

    using PRIRORA.CmdInterp;

    using System.ComponentModel.Composition;

    /// <summary>
    /// Command to list all offline device configurations.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        private const string VerboseArgs = "verbose";
        private const string PlaceholderArgs = "empty";
        private const string ContractArgs = "contract";

        private readonly IConfiguresOfflineDevices _offlineDevices;

        [ImportingConstructor]
        private DevicesCommand(IConfiguresOfflineDevices offlineDevices) => _offlineDevices = offlineDevices;

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            var cmdBase = new Cmd("Devices", "Prints information about Dante device assignments.", Execute);
            cmdBase.AddArgument(
                new SwitchArgument('v', VerboseArgs, "Print verbose information rather than a summary.")).AddArgument(
                new SwitchArgument('p', PlaceholderArgs, "Filter by only those that are placeholder devices, i.e. not networked.")).AddArgument(
                new SwitchValueArgument('c', ContractArgs, "Filter by those that have a specified device contract."));

            return cmdBase;
        }

        private void Execute(UserArgumentValues args)
        {
            var filter = new ContractFilter();
            var verbose = args.ArgumentIsPresent(VerboseArgs);

            var devices = _offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();
            
            if (args.ArgumentIsPresent(PlaceholderArgs))
                devices = devices.Where((device) => !device.IsNetworked);

            // The parsed value is written straight into the filter object's field, and Matches is
            // a bound delegate that reads that field. Because Where is lazy, the comparison runs
            // only when Print enumerates the sequence.
            if (args.GetValueForArgument(ContractArgs, out filter.contract))
                devices = devices.Where(filter.Matches);

            OfflineDeviceTable.Print(devices, verbose);
        }

        private sealed class ContractFilter
        {
            public string contract;
            
            /// <summary>
            /// Both sides are lowered before Contains, so a contract value of "amp" matches a
            /// classification named "StageAmp".
            /// </summary>
            public bool Matches(Implementation.ISpecifiesOfflineDevice device) => device.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contract.ToLower());
        }
    }
}
