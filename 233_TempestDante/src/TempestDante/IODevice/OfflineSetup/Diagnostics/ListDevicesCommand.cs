/*
 * Defines the Devices console command, which prints a table of offline device configurations that
 * can be narrowed by switches. Execute starts from all configurations held by the injected
 * IConfiguresOfflineDevices and chains one Where clause for each filter switch present. It then
 * hands the resulting lazy sequence and the verbose flag to
 * OfflineDeviceTable.PrintConfigurations.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;

    [ PartCreationPolicy( CreationPolicy.Shared )]
    [ Export( typeof( IOfflineSetupCommand ))]
    internal sealed class ListDevicesCommand : IOfflineSetupCommand
    {
        [ ImportingConstructor ]
        private ListDevicesCommand( IConfiguresOfflineDevices offlineDevicesConfig )
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return ( new Cmd( "Devices",
                              "Prints information about Dante device assignments.",
                              Execute,
                              new SwitchArgument( 'v', VerboseArgument, "Print verbose information rather than a summary." ),
                              new SwitchArgument( 'p', EmptyArgument, "Filter by only those that are placeholder devices, i.e. not networked." ),
                              new SwitchValueArgument( 'c', ContractArgument, "Filter by those that have a specified device contract." )));
        }

        private void Execute( UserArgumentValues arguments )
        {
            // The filter object is created up front so that GetValueForArgument can write the
            // contract text straight into its ContractName field through the out argument. The
            // Matches delegate later reads the value from that field.
            var contractFilter = new ContractFilter();
            var verbose = arguments.ArgumentIsPresent( VerboseArgument );
            // AsEnumerable gives the variable the type IEnumerable, so the Where results below can
            // be assigned back to it. Nothing is filtered until the table enumerates the sequence.
            var offlineDeviceConfigurations = this.offlineDevicesConfig.AllOfflineDeviceConfigurations.AsEnumerable();

            if ( arguments.ArgumentIsPresent( EmptyArgument ))
            {
                // The filters stack. With both -p and -c, a configuration must be non-networked
                // and also match the contract.
                offlineDeviceConfigurations = offlineDeviceConfigurations.Where( configuration => !configuration.IsNetworked );
            }

            if ( arguments.GetValueForArgument( ContractArgument, out contractFilter.ContractName ))
            {
                offlineDeviceConfigurations = offlineDeviceConfigurations.Where( contractFilter.Matches );
            }

            OfflineDeviceTable.PrintConfigurations( offlineDeviceConfigurations, verbose );
        }

        private const String VerboseArgument = "verbose";
        private const String EmptyArgument = "empty";
        private const String ContractArgument = "contract";

        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        private sealed class ContractFilter
        {
            /// <summary>
            /// Matches <paramref name="configuration"/> if the name of the device classification of its device link
            /// contract contains <see cref="ContractName"/>, ignoring case.
            /// </summary>
            internal bool Matches( ISpecifiesOfflineDevice configuration )
            {
                // For example, a ContractName of "mix" matches a classification named "Mixer",
                // because both sides are lowercased before Contains is called.
                return ( configuration.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains( this.ContractName.ToLower() ));
            }

            public String ContractName;
        }
    }
}
