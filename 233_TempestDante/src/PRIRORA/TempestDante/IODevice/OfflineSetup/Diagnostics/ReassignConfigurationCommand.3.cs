/*
 * Registers a REASSIGN diagnostics command that moves an existing offline device configuration's
 * link onto a named Dante device. BuildCmd declares two mandatory arguments, the device name and
 * the configuration UID. HandleCmd resolves the driver first and then the configuration, using the
 * base class helpers, which return null when they fail and print a message for lookup failures.
 * Before asking the shared offline configuration object to reassign, it refuses any device that
 * already holds an assignment anywhere. Every outcome is reported only on the console.
 */
#region Using Directives

using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using System;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Diagnostics commands based on an offline setup manager.
    /// </summary>
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    [ Export( typeof(IOfflineSetupCommand) ) ]
    internal sealed class ReassignConfigurationCommand
        : OfflineSetupCommandBase
        , IOfflineSetupCommand
    {
        //  Construction/Destruction -------------------------------------------

        #region Construction/Destruction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ReassignConfigurationCommand()
        {
        }

        #endregion // Construction/Destruction

        //  IOfflineSetupCommand definition --------------------------------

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
                        "REASSIGN",
                        "Replaces the assignment at a given offline device" +
                        " configuration.",
                        HandleCmd,
                        new MandatoryArgument(
                                DEVICE_ARG,
                                "Name of the Dante device to be reassigned."
                            ),
                        new MandatoryArgument(
                                UID_ARG,
                                "UID (int) of the offline device configuration"
                                + " at which an assignment is to be replaced."
                            )
                    );
        }

        #endregion // IOfflineSetupCommand Definition

        //  Command interpreter integration ----------------------------------

        #region Command Interpreter Integration

        /// <summary>
        /// Handles reassignment of an offline device configuration.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        private void HandleCmd (UserArgumentValues args)
        {
            // Resolve the Dante device...
            var driver = ResolveDeviceDriver( args );
            // A null driver ends the command here without printing anything more.
            if ( driver == null )
                return;

            // Resolve the offline device configuration...
            var config = ResolveConfiguration( args );
            // The device is resolved before the configuration, so when both are bad only the
            // device failure is reported.
            if ( config == null )
                return;

            // Task the offline device configuration assignment engine...
            var existingAssignment = OfflineDevicesConfig.GetOfflineDeviceConfiguration( driver );
            // Any existing assignment blocks the change, including one at the same UID as the
            // target, so this command never links one device at two configurations.
            if ( existingAssignment != null )
            {
                Console.WriteLine(
                        "Failed: specified device is already assigned at" +
                        " {0}.",
                        existingAssignment.Uid
                    );
                return;
            }

            // The call is keyed by the resolved configuration's Uid, not the typed int, and that
            // UID was already range-checked and found by ResolveConfiguration.
            if ( !OfflineDevicesConfig.ReassignConfiguration( config.Uid, driver ) )
            {
                // A false result gets this generic message, with no detail on why the link was not
                // changed.
                Console.WriteLine(
                        "Failed to change link at offline device configuration {0}.",
                        config.Uid
                    );
                return;
            }

            Console.WriteLine(
                    "Configured device with offline device configuration" +
                    " {0}.",
                    config.Uid
                );
        }

        #endregion // Command Interpreter Integration
    }
}
