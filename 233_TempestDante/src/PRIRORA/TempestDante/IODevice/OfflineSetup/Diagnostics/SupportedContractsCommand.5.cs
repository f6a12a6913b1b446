/*
 * Registers a SupportedContracts diagnostics command that prints, as a table, every device
 * classification the injected provider reports as supported. The provider comes in through the MEF
 * importing constructor and is only queried when the command runs, so the output reflects the
 * provider's state at that moment. HandleCmd builds a fresh three-column Tabulator on every call,
 * unlike the static tabulator used for device listings, and writes the tabulated text to the
 * console. There is a single column set and no verbose flag, so the three columns make up the
 * whole table.
 */
#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Reports the supported device link contracts.
    /// </summary>
    [ Export( typeof(IOfflineSetupCommand) ) ]
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    internal sealed class SupportedContractsCommand
        : IOfflineSetupCommand
    {
        //  Member variable(s) -------------------------------------------------

        #region Member Variables

        /// <summary>
        /// Provider of supported device classifications.
        /// </summary>
        private readonly SupportedDeviceClassificationsProvider classificationsProvider;

        #endregion // Member Variables

        //  Construction/Destruction -------------------------------------------

        #region Construction/Destruction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="classificationsProvider">Provider of supported device classifications.</param>
        [ ImportingConstructor ]
        private SupportedContractsCommand (SupportedDeviceClassificationsProvider classificationsProvider)
        {
            // Only stored here; nothing is read from the provider until HandleCmd runs.
            this.classificationsProvider = classificationsProvider;
        }

        #endregion // Construction/Destruction

        //  IOfflineSetupCommand definition ------------------------------------

        #region IOfflineSetupCommand Definition

        /// <summary>
        /// Builds and returns this command element.
        /// </summary>
        /// <returns>
        /// The constructed command element.
        /// </returns>
        PRIRORA.CmdInterp.CmdBase IOfflineSetupCommand.BuildCmd ()
        {
            // No argument definitions are passed, so the command takes no arguments, and HandleCmd
            // accordingly has no UserArgumentValues parameter.
            return
                new Cmd(
                        "SupportedContracts",
                        "Prints all supported device link contracts.",
                        HandleCmd
                    );
        }

        #endregion // IOfflineSetupCommand Definition

        //  Command interpreter integration ------------------------------------

        #region Command Interpreter Integration

        /// <summary>
        /// Handles printing of the supported device link contracts.
        /// </summary>
        private void HandleCmd ()
        {
            // The name column reads Name through a cast to Classification, model ids are flattened
            // into one string with AsString, and the generic flag is shown as a check mark.
            var tabulator =
                new Tabulator<DanteDeviceClassification>(
                        new[]
                        {
                            new ColumnDefinition< DanteDeviceClassification >(
                                "name",
                                s => ( ( Classification ) s ).Name
                            ),
                            new ColumnDefinition< DanteDeviceClassification >(
                                "model ids",
                                s => s.ModelIds.AsString()
                            ),
                            new ColumnDefinition< DanteDeviceClassification >(
                                "generic",
                                s => s.IsGeneric.ToCheckMarkString()
                            ),
                        }
                    );

            // Tabulate is called without a verbose flag, so only the single column set defined
            // above is printed.
            Console.WriteLine(
                    tabulator.Tabulate(
                            classificationsProvider.AllSupportedDeviceClassifications
                        )
                );
        }

        #endregion // Command Interpreter Integration
    }
}
