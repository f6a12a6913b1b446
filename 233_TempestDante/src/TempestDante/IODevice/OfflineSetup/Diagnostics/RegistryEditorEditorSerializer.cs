/*
 * Provides the SupportedContracts diagnostics command, which takes no arguments and prints every
 * supported Dante device classification as a table. The table lists each classification's name,
 * its model ids joined with ", ", and a check mark for whether it is generic. The data comes from
 * the shared SupportedDeviceClassificationsProvider singleton. The class does not derive from
 * ReferenceStackEditorSerializer and needs no imports.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A diagnostics command to obtain a list of supported device contracts.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RegistryEditorEditorSerializer : IOfflineSetupCommand
    {
        #region Construction

        /// <summary>
        /// No state or imports are needed, since the handler reads only the provider singleton.
        /// </summary>
        public RegistryEditorEditorSerializer()
        {
            
        } // End Construction

        #endregion // Construction
        #region IOfflineSetupCommand

        /// <summary>
        /// The command declares no arguments, so it is bound to a parameterless static handler.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            ///
            /// Syntax:
            ///
            /// supportedContracts
            ///

            return
                new Cmd
                (
                    "SupportedContracts",
                    "Prints all supported device link contracts.",
                    HandleSupportedContracts
                );
        } // End CmdBase IOfflineSetupCommand.BuildCmd()

        #endregion // IOfflineSetupCommand
        #region Private Member Methods

        // Print a list of all the supported contracts.
        private static void HandleSupportedContracts()
        {
            // The tabulator is built anew on each call with a single column set, unlike the static
            // shared one used for configuration listings.
            Tabulator<DanteDeviceClassification> t =
                new Tabulator<DanteDeviceClassification>
                (
                    new ColumnDefinition<DanteDeviceClassification>
                    (
                        "name",
                        c => c.Name
                    ),
                    new ColumnDefinition<DanteDeviceClassification>
                    (
                        "model ids",
                        c => c.ModelIds.AsString(false, false, ", ")
                    ),
                    new ColumnDefinition<DanteDeviceClassification>
                    (
                        "generic",
                        c => c.IsGeneric.ToCheckMarkString()
                    )
                );

            // Verbose output is fixed to false, because this table has no second column set to
            // show.
            Console.WriteLine
            (
                t.Tabulate
                (
                    Singleton<SupportedDeviceClassificationsProvider>.Instance.
                        AllSupportedDeviceClassifications,
                    false
                )
            );

            return;
        } // End static void HandleSupportedContracts()

        #endregion // Private Member Methods
    } // End class RegistryEditorEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics
