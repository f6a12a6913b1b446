#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;
using System.Linq;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Reports the offline device configurations.
    /// </summary>
    [ Export( typeof(IOfflineSetupCommand) ) ]
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    internal sealed class ListDevicesCommand
        : IOfflineSetupCommand
    {
        //  Constant(s) --------------------------------------------------------

        #region Constants

        /// <summary>
        /// Argument name for verbose control.
        /// </summary>
        private const string VERBOSE_ARG = "verbose";

        /// <summary>
        /// Argument name for empty assignments.
        /// </summary>
        private const string EMPTY_ONLY_ARG = "empty";

        /// <summary>
        /// Argument name for partial or empty contract filter.
        /// </summary>
        private const string PARTIAL_OR_EMPTY_CONTRACT_ONLY_ARG = "contract";

        #endregion // Constants

        //  Member variable(s) -------------------------------------------------

        #region Member Variable(s)

        /// <summary>
        /// Core offline device configuration and management.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevices;

        #endregion // Member Variable(s)

        //  Construction/Destruction -------------------------------------------

        #region Construction/Destruction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="offlineDevices">Core offline device configuration and management.</param>
        [ ImportingConstructor ]
        private ListDevicesCommand (IConfiguresOfflineDevices offlineDevices)
        {
            this.offlineDevices = offlineDevices;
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
            return
                new Cmd(
                        "Devices",
                        "Prints information about Dante device assignments.",
                        HandleCmd,
                        new SwitchArgument(
                                'v',
                                VERBOSE_ARG,
                                "Print verbose information rather than" +
                                " a summary."
                            ),
                        new SwitchArgument(
                                'p',
                                EMPTY_ONLY_ARG,
                                "Filter by only those that are placeholder" +
                                " devices, i.e. not networked."
                            ),
                        new SwitchValueArgument(
                                'c',
                                PARTIAL_OR_EMPTY_CONTRACT_ONLY_ARG,
                                "Filter by those that have a specified" +
                                " device contract."
                            )
                    );
        }

        #endregion // IOfflineSetupCommand Definition

        //  Command interpreter integration ------------------------------------

        #region Command Interpreter Integration

        /// <summary>
        /// Handles printing of the offline device configurations.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        private void HandleCmd (UserArgumentValues args)
        {
            // All three filters are optional and combine; with none present, every configuration
            // is listed.
            var verbose = args.ArgumentIsPresent( VERBOSE_ARG );

            // AsEnumerable keeps the filters below as deferred LINQ, so nothing is evaluated until
            // the tabulator enumerates the list.
            var list = offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();

            if ( args.ArgumentIsPresent( EMPTY_ONLY_ARG ) )
            {
                // The "empty" switch (-p) keeps only configurations that are not networked,
                // meaning placeholders with no device assigned.
                list = list.Where( p => !p.IsNetworked );
            }

            string contract;

            if (
                    args.GetValueForArgument(
                            PARTIAL_OR_EMPTY_CONTRACT_ONLY_ARG,
                            out contract
                        )
                )
            {
                // This is a case-insensitive substring match on the classification name, so "-c
                // stage" also matches "Stagebox". Every remaining configuration must have a
                // non-null DeviceLink, Contract, classification and Name, or the query throws
                // while printing.
                list =
                    list.Where(p =>
                        p.DeviceLink.Contract.DeviceClassification.Name.ToLower()
                            .Contains( contract.ToLower() ) );
            }

            OfflineDeviceTabulation.PrintDevices( list, verbose);
        }

        #endregion // Command Interpreter Integration
    }
}
