/*
 * Provides the SupportedContracts command, which takes no arguments and prints every device
 * classification from the shared SupportedDeviceClassificationsProvider instance. Each call builds
 * a fresh three-column table of name, comma-separated model ids and a generic check mark, and
 * tabulates it in non-verbose mode.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [ PartCreationPolicy(CreationPolicy.Shared) ]
    [ Export(typeof(IOfflineSetupCommand)) ]
    internal sealed class SupportedContractsCommand
        :   IOfflineSetupCommand
    {
        public SupportedContractsCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts","Prints all supported device link contracts.",this.Execute);
        }

        void Execute()
        {
            // AllSupportedDeviceClassifications is read on each invocation, so the output follows
            // whatever the provider holds at that moment.
            Console.WriteLine(new Tabulator<DanteDeviceClassification>(
                new ColumnDefinition<DanteDeviceClassification>("name",classification => ((Classification)classification).Name),
                new ColumnDefinition<DanteDeviceClassification>("model ids",classification => classification.ModelIds.AsString(false,false,", ")),
                new ColumnDefinition<DanteDeviceClassification>("generic",classification => classification.IsGeneric.ToCheckMarkString())).
                Tabulate(Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications,false));
        }
    }
}
