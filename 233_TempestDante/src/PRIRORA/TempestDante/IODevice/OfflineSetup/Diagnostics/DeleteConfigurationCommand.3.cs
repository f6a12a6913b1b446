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
    internal sealed class DeleteConfigurationCommand
        : OfflineSetupCommandBase
        , IOfflineSetupCommand
    {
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
        private DeleteConfigurationCommand (IConfiguresOfflineDevices offlineDevices)
        {
            // This class reads its own constructor-injected field, while the base class also
            // exposes an imported OfflineDevicesConfig; both come from the same MEF container.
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
            // The mixed case in "DELete" follows the other command names here, where the capital
            // letters appear to mark a short form; only the string itself is shown.
            return
                new Cmd(
                        "DELete",
                        "Deletes an existing device configuration" +
                        " (unmakes any link in the process).",
                        HandleCmd,
                        new MandatoryArgument(
                                UID_ARG,
                                "UID (int) of the configuration to be deleted."
                            )
                    );
        }

        #endregion // IOfflineSetupCommand Definition

        //  Command interpreter integration ------------------------------------

        #region Command Interpreter Integration

        /// <summary>
        /// Handles deletion of an offline device configuration.
        /// </summary>
        /// <param name="args">Values easily retrieved for specified arguments.</param>
        private void HandleCmd (UserArgumentValues args)
        {
            // The value is read as an Int32 but the store keys configurations by ushort, so the
            // parse alone does not bound the range.
            int uid;
            if ( !args.GetInt32ValueForArgument( UID_ARG, out uid ) )
                return;

            if ( uid < ushort.MinValue || uid > ushort.MaxValue )
            {
                Console.WriteLine( "UID {0} is outside the valid range ({1}-{2}).", uid, ushort.MinValue, ushort.MaxValue );
                return;
            }

            // Out-of-range input is rejected above, so the cast to ushort cannot wrap.
            if ( !this.offlineDevices.DeleteConfiguration( ( ushort ) uid ) )
            {
                // A false result is reported without detail; the message echoes the typed value,
                // which is the one actually passed.
                Console.WriteLine( "Failed to delete any device configuration with UID {0}.", uid );
                return;
            }

            Console.WriteLine( "Deleted device configuration with UID {0}.", uid );
        }

        #endregion // Command Interpreter Integration
    }
}
