/*
 * Lists offline device configurations as a table, optionally narrowed by filters. Execute starts
 * from every configuration held by the injected IConfiguresOfflineDevices, chains a Where clause
 * for each filter switch present, and hands the still-unevaluated sequence to
 * OfflineDeviceTable.Print, which enumerates it while tabulating. Unlike the other commands it
 * does not derive from OfflineSetupCommandBase and receives its configuration source only through
 * its constructor.
 */
using System.ComponentModel.Composition;
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Provides a command to interact with Tempest Dante I/O device configurations when
    /// no devices are networked.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DevicesCommand :
        IOfflineSetupCommand
    {
        /// <summary>
        /// Long names of the switches; BuildCmd registers them and Execute looks them up by the
        /// same strings, so both places must change together.
        /// </summary>
        const string VerboseArgumentName = "verbose";
        const string EmptyArgumentName = "empty";
        const string ContractArgumentName = "contract";

        readonly IConfiguresOfflineDevices offlineDevicesConfig;

        [ImportingConstructor]
        DevicesCommand(
            IConfiguresOfflineDevices offlineDevicesConfig)
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            const string name = "Devices";

            const string description =
                "Prints information about Dante device assignments.";

            CmdArgsDelegate handler = Execute;

            var arguments = new Argument[3]
            {
                new SwitchArgument(
                    'v',
                    VerboseArgumentName,
                    "Print verbose information rather than a summary."),

                new SwitchArgument(
                    'p',
                    EmptyArgumentName,
                    "Filter by only those that are placeholder devices, i.e. not networked."),

                new SwitchValueArgument(
                    'c',
                    ContractArgumentName,
                    "Filter by those that have a specified device contract.")
            };

            return new Cmd(
                name,
                description,
                handler,
                arguments);
        }

        void Execute(UserArgumentValues arguments)
        {
            var verbosePrinting = arguments.ArgumentIsPresent(VerboseArgumentName);

            var offlineDevices = this.offlineDevicesConfig.AllOfflineDeviceConfigurations.AsEnumerable();

            // The filters are chained, so giving both switches keeps only unnetworked
            // configurations whose contract also matches.
            if (arguments.ArgumentIsPresent(EmptyArgumentName))
            {
                offlineDevices = offlineDevices.Where(config => !config.IsNetworked);
            }

            string contractFilter;

            if (arguments.GetValueForArgument(ContractArgumentName, out contractFilter))
            {
                // Case-insensitive substring match on the contract's classification name, done by
                // lowering both sides with the current culture, so a filter "amp" keeps a name
                // "StageAmp". The lambda captures contractFilter and reads it only when the query
                // is enumerated.
                offlineDevices = offlineDevices.Where(config
                    => config.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contractFilter.ToLower())
                );
            }

            OfflineDeviceTable.Print(offlineDevices, verbosePrinting);
        }
    }
}
