/*
 * Defines the Devices command, which prints a table of every offline device configuration. Two
 * optional filters can narrow the list: one keeps only configurations that are not networked, and
 * one keeps configurations whose contract classification name contains a given text. A verbose
 * switch is passed through to the table printer. The filters are chained as deferred LINQ queries,
 * so the collection is read only when OfflineDeviceTable.Print enumerates it. This class does not
 * derive from OfflineSetupCommandBase and receives the configuration service through its importing
 * constructor.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IOfflineSetupCommand ) )]
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        /// <summary>
        /// These switch names are used both in BuildCmd and in Execute, so the two must stay
        /// identical.
        /// </summary>
        private const string VerboseSwitch = "verbose";
        private const string EmptySwitch = "empty";
        private const string ContractSwitch = "contract";

        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        [ImportingConstructor]
        private DevicesCommand( IConfiguresOfflineDevices offlineDevicesConfig ) {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// The 'p' switch is registered under the "empty" name; the 'c' switch takes a value that
        /// holds the contract text.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd() {
            return new Cmd( "Devices", "Prints information about Dante device assignments.", Execute,
                new SwitchArgument( 'v', DevicesCommand.VerboseSwitch, "Print verbose information rather than a summary." ),
                new SwitchArgument( 'p', DevicesCommand.EmptySwitch, "Filter by only those that are placeholder devices, i.e. not networked." ),
                new SwitchValueArgument( 'c', DevicesCommand.ContractSwitch, "Filter by those that have a specified device contract." )
            );
        }

        #endregion

        private void Execute( UserArgumentValues arguments ) {
            string contract;

            bool verbose = arguments.ArgumentIsPresent( DevicesCommand.VerboseSwitch );

            // AsEnumerable lets the Where results below be assigned back to the same variable.
            IEnumerable<ISpecifiesOfflineDevice> configurations = this.offlineDevicesConfig.AllOfflineDeviceConfigurations.AsEnumerable();

            // With the placeholder switch absent, configurations are kept whatever their networked
            // state.
            if( arguments.ArgumentIsPresent( DevicesCommand.EmptySwitch ) )
                configurations = configurations.Where( c => c.IsNetworked == false );

            // Lowercasing both sides makes the match a case-insensitive substring test; for
            // example, "amp" matches a classification named "Amplifier".
            if( arguments.GetValueForArgument( DevicesCommand.ContractSwitch, out contract ) )
                configurations = configurations.Where( c => c.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains( contract.ToLower() ) );

            // Both filters can apply together, so the printed rows are those that pass each filter
            // that was given.
            OfflineDeviceTable.Print( configurations, verbose );
        }
    }
}
