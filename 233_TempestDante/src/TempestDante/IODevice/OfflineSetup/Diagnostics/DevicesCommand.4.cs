/*
 * Implements the Devices diagnostic command, which lists offline device configurations as a table.
 * Execute starts from every configuration in the imported store and narrows the sequence with the
 * optional empty and contract filters. It then hands the result to OfflineDeviceTable.Print
 * together with the verbose flag. The Where calls are deferred by LINQ, so filtering runs only
 * when the table code enumerates the sequence.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using System.Linq;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        private const string VerboseOption = "verbose";
        private const string EmptyOption = "empty";
        private const string ContractOption = "contract";
        private readonly IConfiguresOfflineDevices configurations;
        /// <summary>
        /// Cached delegate for IsUnlinked, created the first time the empty option is used. Because
        /// the field is static, every instance shares it after that.
        /// </summary>
        private static System.Func<ISpecifiesOfflineDevice, bool> unlinkedFilter;

        [ImportingConstructor]
        private DevicesCommand(IConfiguresOfflineDevices configurations)
        {
            this.configurations = configurations;
        }

        ToolbarStream IOfflineSetupCommand.BuildCmd()
        {
            return new TeltanexScope(
                "Devices",
                "Prints information about Dante device assignments.",
                Execute,

                new SelectionConverter(
                    'v',
                    VerboseOption,
                    "Print verbose information rather than a summary."),

                new SelectionConverter(
                    'e',
                    EmptyOption,
                    "Filter by only those that have no active assignment."),

                new DockingPaneEventArgs(
                    'c',
                    ContractOption,
                    "Filter by those that have a specified device contract."));
        }

        private void Execute(IconDesigner scope)
        {
            var verbose =
                scope.LoadControl(VerboseOption);
            var selected = configurations.AllOfflineDeviceConfigurations.AsEnumerable();

            if (scope.LoadControl(EmptyOption))
            {
                selected = selected.Where(unlinkedFilter ?? (unlinkedFilter = IsUnlinked));
            }
            
            // When both options are given the filters chain, so a row must be unlinked and also
            // match the contract. The out argument writes the contract name straight into the
            // filter's field. Where binds filter.Matches to that same instance, so the predicate
            // sees the name that was read.
            ContractFilter filter = new ContractFilter();
            if (scope.QuoteOptions(ContractOption, out filter.contractName))
            {
                selected = selected.Where(filter.Matches);
            }
            
            OfflineDeviceTable.Print(selected, verbose);
        }

        private static bool IsUnlinked(ISpecifiesOfflineDevice configuration)
        {
            return !configuration.IsLinked;
        }

        /// <summary>
        /// Holds the requested contract text for use as a Where predicate. Matches lowercases both
        /// strings and tests for a substring, so the contract "amp" matches a classification named
        /// "Amplifier".
        /// </summary>
        private sealed class ContractFilter
        {
            public string contractName;
         
            public bool Matches(ISpecifiesOfflineDevice configuration)
            {
                return
                    configuration.
                        DeviceLink.
                        Contract.
                        DeviceClassification.
                        Name.ToLower().Contains(this.contractName.ToLower());
            }
        }
    }



}
