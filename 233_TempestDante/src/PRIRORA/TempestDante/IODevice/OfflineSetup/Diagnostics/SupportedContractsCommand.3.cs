/*
 * Console command SupportedContracts, which prints every device link contract the system supports.
 * It takes no arguments. On each run it builds a Tabulator over DanteDeviceClassification with
 * name, model id and generic columns. It then tabulates the list from the
 * SupportedDeviceClassificationsProvider singleton and writes the result to the console.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        public SupportedContractsCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts", "Prints all supported device link contracts.", Execute);
        }

        /// <summary>
        /// The tabulator is built again on every call, not stored in a field. The name is read
        /// through the Classification type, and model ids are joined with ", ".
        /// </summary>
        private void Execute()
        {
            var tabulator = new Tabulator<DanteDeviceClassification>(
                new[]
                {
                    new ColumnDefinition<DanteDeviceClassification>("name", c => ((Classification)c).Name),
                    new ColumnDefinition<DanteDeviceClassification>("model ids", c => EnumerableExtensions.AsString(c.ModelIds, false, false, ", ")),
                    new ColumnDefinition<DanteDeviceClassification>("generic", c => OutputFormattingExtensions.ToCheckMarkString(c.IsGeneric))
                });

            // Passes false for the verbose flag.
            Console.WriteLine(tabulator.Tabulate(Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications, false));
        }
    }
}
