/*
 * Implements the SupportedContracts diagnostic command, which prints every device classification
 * reported by the imported SupportedDeviceClassificationsProvider. The command takes no arguments,
 * so BuildCmd passes Execute without any parameter descriptions.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        private readonly SupportedDeviceClassificationsProvider classificationsProvider;

        [ImportingConstructor]
        private SupportedContractsCommand(SupportedDeviceClassificationsProvider classificationsProvider)
        {
            this.classificationsProvider = classificationsProvider;
        }

        ToolbarStream IOfflineSetupCommand.BuildCmd()
        {
            return new TeltanexScope(
                "SupportedContracts",
                "Prints all supported device link contracts.",
                Execute);
        }

        /// <summary>
        /// Builds a fresh layout on each call, unlike the static layout in OfflineDeviceTable. It
        /// has three columns: name, model ids and generic. The result of SplitStore for all
        /// supported classifications is then written to the console.
        /// </summary>
        private void Execute()
        {
            // DetachBookmark formats the model ids with two false flags and the string ", ".
            // IsGeneric goes through ConnectWindow like the other boolean columns. SplitStore
            // receives false, the same value OfflineDeviceTable passes when verbose is off.
            System.Console.WriteLine(
                new DirectoryLayout<DanteDeviceClassification>(
                    new ToolboxConverter<DanteDeviceClassification>(
                        "name",
                        collection => collection.Name),

                    new ToolboxConverter<DanteDeviceClassification>(
                        "model ids",
                        collection => ProcessEventArgsStubLoader.DetachBookmark(
                            collection.ModelIds, false, false, ", ")),
                    new ToolboxConverter<DanteDeviceClassification>(
                        "generic",
                        collection => collection.IsGeneric.ConnectWindow())).
                        SplitStore(
                            classificationsProvider.AllSupportedDeviceClassifications,
                            false));
        }
    }
}
