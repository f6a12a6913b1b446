/*
 * Provides the Devices command, which lists offline device configurations from the
 * constructor-injected service as a table. Execute starts from all configurations and narrows them
 * with optional switches: -p keeps only non-networked ones, and -c keeps those whose contract
 * classification name contains the given text. Both filters are LINQ Where clauses, so they
 * combine as an AND and run only when the printer enumerates the sequence. The -v switch selects
 * verbose output.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [ PartCreationPolicy(CreationPolicy.Shared) ]
    [ Export(typeof(IOfflineSetupCommand)) ]
    internal sealed class DevicesCommand
        :   IOfflineSetupCommand
    {
        /// <summary>
        /// These names are the keys under which Execute looks up the switches declared in BuildCmd,
        /// so a name must be changed in both places together.
        /// </summary>
        const string VerboseArgument = "verbose";
        const string EmptyArgument = "empty";
        const string ContractArgument = "contract";

        readonly IConfiguresOfflineDevices configSvc;

        [ImportingConstructor]
        DevicesCommand(IConfiguresOfflineDevices configSvc)
        {
            this.configSvc=configSvc;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("Devices","Prints information about Dante device assignments.",this.Execute,
                new SwitchArgument('v',VerboseArgument,"Print verbose information rather than a summary."),
                new SwitchArgument('p',EmptyArgument,"Filter by only those that are placeholder devices, i.e. not networked."),
                new SwitchValueArgument('c',ContractArgument,"Filter by those that have a specified device contract."));
        }

        void Execute(UserArgumentValues args)
        {
            bool verbose=args.ArgumentIsPresent(VerboseArgument);

            var collection=this.configSvc.AllOfflineDeviceConfigurations.AsEnumerable();

            if(args.ArgumentIsPresent(EmptyArgument))
            {
                collection=collection.Where(config => !config.IsNetworked);
            }

            string contract;
            if(args.GetValueForArgument(ContractArgument,out contract))
            {
                // IndexOf with OrdinalIgnoreCase makes this a case-insensitive substring test, so
                // a value of "io" keeps any classification whose name contains "IO", "Io" or "io"
                // at any position.
                collection=collection.Where(config => config.DeviceLink.Contract.DeviceClassification.Name.IndexOf(contract,StringComparison.OrdinalIgnoreCase)>=0);
            }

            OfflineDeviceConfigurationPrinter.Print(collection,verbose);
        }
    }
}
