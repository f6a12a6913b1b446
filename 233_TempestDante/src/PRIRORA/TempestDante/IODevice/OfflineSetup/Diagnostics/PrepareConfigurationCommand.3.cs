#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Diagnostics commands based on an offline setup manager.
    /// </summary>
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    [ Export( typeof(IOfflineSetupCommand) ) ]
    internal sealed class PrepareConfigurationCommand
        : OfflineSetupCommandBase
        , IOfflineSetupCommand
    {
        //  Constant(s) --------------------------------------------------------

        #region Constants

        /// <summary>
        /// Argument name for a device classification.
        /// </summary>
        private const string CLASSIFICATION_ARG = "classification";

        #endregion // Constants

        //  Member variable(s) -------------------------------------------------

        #region Member Variable(s)

        /// <summary>
        /// Dante device classification resolver.
        /// </summary>
        private readonly DeviceClassificationsResolver classificationsResolver;

        #endregion // Member Variable(s)

        //  Construction/Destruction -------------------------------------------

        #region Construction/Destruction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="classificationsResolver">Dante device classification resolver.</param>
        [ ImportingConstructor ]
        private PrepareConfigurationCommand(DeviceClassificationsResolver classificationsResolver)
        {
            // Only the resolver is injected here; the offline configuration store comes from the
            // base class's property import.
            this.classificationsResolver = classificationsResolver;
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
                        "PREPare",
                        "Prepares a new offline device configuration with a" +
                        " specified device contract.",
                        HandleCmd,
                        new MandatoryArgument(
                                CLASSIFICATION_ARG,
                                "Name (full or partial) of the device" +
                                " classification to form the linking" +
                                " contract of the offline configuration."
                            )
                    );
        }

        #endregion // IOfflineSetupCommand Definition

        //  Command interpreter integration ------------------------------------

        #region Command Interpreter Integration

        /// <summary>
        /// Handles preparation of a new offline device configuration.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        private void HandleCmd (UserArgumentValues args)
        {
            // Resolve the classification name...
            string name;
            // When the argument is missing, this returns quietly; the argument is mandatory, so
            // the interpreter is expected to have rejected the command before this point.
            if ( !args.GetValueForArgument( CLASSIFICATION_ARG, out name ) )
                return;

            // Resolve a classification from that argument...
            var classification = classificationsResolver.ResolveNameToClassification( name, true );
            // ResolveNameToClassification is called with true and the name may be partial, so one
            // classification may be picked from several candidates; null means none was chosen.
            if ( classification == null )
            {
                Console.WriteLine(
                        "Failed to resolve a valid Dante device classification" +
                        " from \"{0}\".",
                        name
                    );
                return;
            }

            // Prepare a configuration for use with that classification as its
            // linking contract/classification...
            var config = OfflineDevicesConfig.CreateConfiguration( classification );
            // CreateConfiguration's result is printed without a null check; the text comes from
            // the configuration's own string form.
            Console.WriteLine(
                    "Prepared new offline device configuration {0}.",
                    config
                );
        }

        #endregion // Command Interpreter Integration
    }
}
