/*
 * Adds a SupportedContracts console command with no arguments. It prints a table of every
 * supported Dante device classification, showing each one's name, its model IDs joined with ", ",
 * and whether it is generic. The data comes from the provider's singleton instance.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        public SupportedContractsCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts",
            "Prints all supported device link contracts.",
            PrintSupportedContracts);
        }

        /// <summary>
        /// A new three-column Tabulator is built on every call, and the classifications are read
        /// from the singleton at that point.
        /// </summary>
        private void PrintSupportedContracts()
        {
            Console.WriteLine(new Tabulator<TempestDante.IODevice.DanteDeviceClassification>(
                new ColumnDefinition<TempestDante.IODevice.DanteDeviceClassification>("name", classification => classification.Name),
                new ColumnDefinition<TempestDante.IODevice.DanteDeviceClassification>("model ids", classification => classification.ModelIds.AsString(false, false, ", ")),
                new ColumnDefinition<TempestDante.IODevice.DanteDeviceClassification>("generic", classification => classification.IsGeneric.ToCheckMarkString())).Tabulate(Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications));
        }
    }
}
