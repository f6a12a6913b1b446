/*
 * Provides the SupportedContracts command, which prints every device classification that the
 * SupportedDeviceClassificationsProvider singleton reports. The command takes no arguments and
 * does not derive from OfflineSetupCommandBase. Each run builds a fresh tabulator with name,
 * model-id and generic columns and writes the table to the console.
 */
extern alias TempestDante_IODevice_OfflineSetup;
extern alias SolteRen;

using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts",
                           "Prints all supported device link contracts.",
                           Execute);
        }

        private void Execute()
        {
            // The tabulator is built anew on each call from a single column array, and Tabulate is
            // passed false for its flag. The name column reads Name through the Classification
            // type, model ids are rendered with AsString, and IsGeneric is shown as a check mark.
            Console.WriteLine(new Tabulator<DanteDeviceClassification>(new[]
                                                                        {
                                                                            new ColumnDefinition<DanteDeviceClassification>("name",
                                                                                                                            classification => ((Classification) classification).Name),
                                                                            new ColumnDefinition<DanteDeviceClassification>("model ids",
                                                                                                                            classification => classification.ModelIds.AsString()),
                                                                            new ColumnDefinition<DanteDeviceClassification>("generic",
                                                                                                                            classification => classification.IsGeneric.ToCheckMarkString())
                                                                        }).Tabulate(Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications, false));
        }
    }
}
