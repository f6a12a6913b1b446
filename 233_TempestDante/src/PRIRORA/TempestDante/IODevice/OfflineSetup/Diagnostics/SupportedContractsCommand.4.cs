/*
 * Defines the SupportedContracts command, which takes no arguments. It prints a table of every
 * device classification supplied by the singleton SupportedDeviceClassificationsProvider. The
 * table shows each classification's name, its model ids and whether it is generic. A new Tabulator
 * is built on each call and is given only one set of columns.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IOfflineSetupCommand ) )]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        public SupportedContractsCommand() {
        }

        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd() {
            // No arguments are declared, so Cmd is given a parameterless Execute.
            return new Cmd( "SupportedContracts", "Prints all supported device link contracts.", Execute );
        }

        #endregion

        private void Execute() {
            // The verbose flag passed to Tabulate is fixed at false, and the table is printed in a
            // single WriteLine.
            Console.WriteLine(
                new Tabulator<DanteDeviceClassification>(
                    new ColumnDefinition<DanteDeviceClassification>( 
                        "name", it => it.Name ), 
                    new ColumnDefinition<DanteDeviceClassification>( 
                        "model ids", c => c.ModelIds.AsString() ), 
                    new ColumnDefinition<DanteDeviceClassification>( 
                        "generic", h => h.IsGeneric.ToCheckMarkString() )
                ).Tabulate( Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications, false )
            );
        }
    }
}
