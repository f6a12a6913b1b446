#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A diagnostics command to display of all offline device configurations.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TextFileSerializerEditorSerializer : IOfflineSetupCommand
    {
        #region Construction

        /// <summary>
        /// The provider is injected through the constructor, unlike the commands derived from the
        /// base class, which receive it by property import.
        /// </summary>
        [ImportingConstructor]
        private TextFileSerializerEditorSerializer(IConfiguresOfflineDevices dgobj)
        {
            offlineDevices = dgobj;
        } // End Construction

        #endregion // Construction
        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            ///
            /// Syntax:
            ///
            /// [-v] [-p] [-c:<contract>]
            ///

            return new Cmd
            (
                "Devices",
                "Prints information about Dante device assignments.",
                HandleDevices,
                // '-v' switch controls whether to provide verbose output.
                new SwitchArgument
                (
                    'v',
                    verboseArg,
                    "Print verbose information rather than a summary."
                ),
                // '-p' switch controls whether to filter by those that are placeholder
                // configurations (i.e. not networked).
                new SwitchArgument
                (
                    'p',
                    placeholderArg,
                    "Filter by only those that are placeholder devices, i.e. not networked."
                ),
                // '-c:' switch control allows filtering by contract name.
                new SwitchValueArgument
                (
                    'c',
                    contractArg,
                    "Filter by those that have a specified device contract."
                )
            );
        } // End CmdBase IOfflineSetupCommand.BuildCmd()

        #endregion // IOfflineSetupCommand
        #region Private Member Methods

        // We've been provided with optional verbose, placeholder, and contract filter inputs.
        void HandleDevices( UserArgumentValues args )
        {
            // Is the verbose flag present?
            bool verbose = args.ArgumentIsPresent(verboseArg);

            // Nothing is read yet. The Where filters below stay lazy until the publisher
            // enumerates them.
            IEnumerable<ISpecifiesOfflineDevice> dcList =
                offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();

            // Is the placeholder flag present?
            if ( args.ArgumentIsPresent( placeholderArg ) )
            {
                // Placeholder here means "not currently networked". The user switch is 'p', but
                // the argument name is "empty".
                dcList = dcList.Where(c => !c.IsNetworked);
            }

            // Get the contract filter
            string dcName;
            if ( args.GetValueForArgument( contractArg, out dcName ) )
            {
                // The match is a case-insensitive substring test on the classification name. For
                // example, "mic" matches "MicPre8". Both filters together act as a logical AND.
                // Any configuration without a link or contract throws during publishing.
                dcList = dcList.Where
                (
                    c =>
                        c.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains
                        (
                            dcName.ToLower()
                        )
                );
            }


            // Filters are done; now publish the selection.
            BitmapSiteEditorSerializer.PublishSelection(dcList, verbose);

        } // End void HandleDevices( UserArgumentValues args )

        #endregion // Private Member Methods
        #region Private Data Members

        /// <summary>
        /// The name of the verbose switch argument.
        /// </summary>
        const string verboseArg = "verbose";

        /// <summary>
        /// The name of the placeholder switch argument.
        /// </summary>
        const string placeholderArg = "empty";

        /// <summary>
        /// The name of the contract switch argument.
        /// </summary>
        const string contractArg = "contract";

        /// <summary>
        /// The offline device configuration provider.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevices;

        #endregion // Private Data Members
    } // End class TextFileSerializerEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics
