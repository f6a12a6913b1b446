/*
 * Prints a table of every device classification that the imported provider reports as supported.
 * Each row shows the name, the model ids joined by commas, and a check mark for whether the
 * classification is generic. The command takes no arguments, so Execute has no parameters.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;

    using System.ComponentModel.Composition;

    using UtilsLib;

    using Implementation;
    using Tabs = PRIRORA.CmdInterp.OutputFormatting.ColumnDefinition<TempestDante.IODevice.DanteDeviceClassification>;

    /// <summary>
    /// Command to list all supported device link contracts.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        private readonly SupportedDeviceClassificationsProvider _classificationsProvider;

        [ImportingConstructor]
        private SupportedContractsCommand(SupportedDeviceClassificationsProvider classificationsProvider) => _classificationsProvider = classificationsProvider;

        CmdBase IOfflineSetupCommand.BuildCmd() => new Cmd("SupportedContracts", "Prints all supported device link contracts.", Execute);

        private void Execute()
        {
            // The columns are defined inline instead of in a static field, so each run builds a
            // new Tabulator. False is passed as the verbose flag.
            Console.WriteLine(new Tabulator<TempestDante.IODevice.DanteDeviceClassification>(new[] {
                new Tabs("name", (dc) => dc.Name),
                new Tabs("model ids", (dc) => dc.ModelIds.AsString(false, false, ", ")),
                new Tabs("generic", (dc) => dc.IsGeneric.ToCheckMarkString()),
            }).Tabulate(_classificationsProvider.AllSupportedDeviceClassifications, false));
        }
    }
}
