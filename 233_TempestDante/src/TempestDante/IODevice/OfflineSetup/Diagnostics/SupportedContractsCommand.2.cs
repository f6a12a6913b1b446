/*
 * Registers the SupportedContracts command, which prints a table of every classification that the
 * SupportedDeviceClassificationsProvider singleton reports as supported. The table has name, model
 * ids and generic columns. It is built anew on each call to Execute and is always tabulated with
 * verbose set to false.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts", "Prints all supported device link contracts.", Execute);
        }

        private void Execute()
        {
            Console.WriteLine(
            new Tabulator<DanteDeviceClassification>(new[]
            {
                new ColumnDefinition<DanteDeviceClassification>("name", (classification) => ((Classification)classification).Name),
                new ColumnDefinition<DanteDeviceClassification>("model ids", (classification) => classification.ModelIds.AsString(false, false, ", ", null, null)),
                new ColumnDefinition<DanteDeviceClassification>("generic", (classification) => classification.IsGeneric.ToCheckMarkString())
            }).Tabulate(Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications, false));
        }
    }
}
