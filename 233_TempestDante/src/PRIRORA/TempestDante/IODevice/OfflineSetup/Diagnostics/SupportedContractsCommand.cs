/*
 * Provides the SupportedContracts diagnostic command, which prints every device classification
 * that the shared provider reports as supported. The command takes no arguments. Each time it
 * runs, it builds a three-column table of name, model IDs and generic flag, and writes it to the
 * console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// An instance gives the command that registered with the <see cref="ICmdInputMediator"/> to
    /// print the supported link contracts.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        /// <summary>
        /// Constructs the command using composition.
        /// </summary>
        public SupportedContractsCommand()
        {
        }

        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts", "Prints all supported device link contracts.", HandleCommand);
        }

        private void HandleCommand()
        {
            // The tabulator is built fresh on each run, unlike the static one in
            // OfflineDeviceConfigurationPrinter. It has a single column set only.
            var tabulator = new Tabulator<DanteDeviceClassification>(new[]
            {
                new ColumnDefinition<DanteDeviceClassification>(
                    "name", c => c.Name),
                new ColumnDefinition<DanteDeviceClassification>(
                    "model ids", c => c.ModelIds.AsString(false, false)),
                new ColumnDefinition<DanteDeviceClassification>("generic",
                    c => c.IsGeneric.ToCheckMarkString())
            });
            // Passing false gives the same non-verbose output that the Devices command gives when
            // its verbose switch is absent.
            Console.WriteLine(
                tabulator.Tabulate(
                    Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications, false));
        }

        #endregion
    }
}
