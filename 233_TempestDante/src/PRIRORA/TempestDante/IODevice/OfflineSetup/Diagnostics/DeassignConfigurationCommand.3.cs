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
    [ Export( typeof(IOfflineSetupCommand) ) ]
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    internal sealed class DeassignConfigurationCommand
        : OfflineSetupCommandBase
        , IOfflineSetupCommand
    {
        //  Construction/Destruction -------------------------------------------

        #region Construction/Destruction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public DeassignConfigurationCommand ()
        {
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
                        "DEASSIGN",
                        "Unmakes an existing assignment between an offline" +
                        " configuration and a device.",
                        HandleCmd,
                        new MandatoryArgument(
                                UID_ARG,
                                "UID (int) of the offline device configuration" +
                                " at which an assignment is to be unmade."
                            )
                    );
        }

        #endregion // IOfflineSetupCommand Definition

        //  Command interpreter integration ------------------------------------

        #region Command Interpreter Integration

        /// <summary>
        /// Handles removal of an offline device configuration assignment.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        private void HandleCmd (UserArgumentValues args)
        {
            // Resolve the offline device configuration UID...
            int uid;
            // Argument parse failure returns with no message.
            if (
                    !args.GetInt32ValueForArgument(
                            UID_ARG,
                            out uid
                        )
                )
            {
                return;
            }

            // The int is again cast to ushort, so values outside 0 to 65535 are refused first.
            // A false result means no assignment was removed at that UID, whether the
            // configuration is absent or already unassigned.
            if ( uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration( ( ushort ) uid ) )
            {
                Console.WriteLine(
                        "Failed to unmake any assignment with UID {0}.",
                        uid
                    );
                return;
            }

            Console.WriteLine(
                    "Unmade assignment at {0}.",
                    uid
                );
        }

        #endregion // Command Interpreter Integration
    }
}
