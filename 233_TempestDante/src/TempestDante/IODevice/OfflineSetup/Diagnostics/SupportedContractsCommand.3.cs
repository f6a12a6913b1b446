/*
 * Defines the SupportedContracts console command, which takes no arguments. It prints every
 * supported device classification as a table of name, model ids and generic flag. The table and
 * its columns are built afresh on each run, and the rows come from the singleton
 * SupportedDeviceClassificationsProvider.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.UtilsLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;

    [ Export( typeof( IOfflineSetupCommand ))]
    [ PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return ( new Cmd( "SupportedContracts", 
                              "Prints all supported device link contracts.",
                              Execute ));
        }

        private void Execute()
        {
            Console.WriteLine( new Tabulator< DanteDeviceClassification >( new []
            {
                new ColumnDefinition< DanteDeviceClassification >( "name", classification => (( PRIRORA.NetworkTypes.IODevice.Classification ) classification ).Name ), 
                new ColumnDefinition< DanteDeviceClassification >( "model ids", classification => classification.ModelIds.AsString( false, false, ", " )),
                new ColumnDefinition< DanteDeviceClassification >( "generic", classification => classification.IsGeneric.ToCheckMarkString() )
            }).Tabulate( Singleton< SupportedDeviceClassificationsProvider >.Instance.AllSupportedDeviceClassifications, false ));
        }
    }
}
