/*
 * Defines the DELete console command, which removes an offline device configuration by UID. It
 * does this through an IConfiguresOfflineDevices received by MEF constructor injection. Execute
 * parses the UID, refuses values outside the UInt16 range, calls DeleteConfiguration and prints
 * whether anything was removed. The command help states that any link at that configuration is
 * unmade as well.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;

    [ Export( typeof( IOfflineSetupCommand ) )]
    [ PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class DeleteConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// MEF calls this private constructor because it is marked ImportingConstructor. The
        /// injected service is kept in a field, and Execute uses that field instead of the
        /// inherited OfflineDevicesConfig property.
        /// </summary>
        [ ImportingConstructor ]
        private DeleteConfigurationCommand( IConfiguresOfflineDevices offlineDevicesConfig )
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return ( new Cmd( "DELete",
                              "Deletes an existing device configuration (unmakes any link in the process).",
                              Execute,
                              new MandatoryArgument( UidArgument,
                                                     "UID (int) of the configuration to be deleted." )));
        }

        private void Execute( UserArgumentValues arguments )
        {
            int uid;

            // A missing or non-integer uid ends the command without a message of its own.
            if ( !arguments.GetInt32ValueForArgument( UidArgument, out uid ))
            {
                return;
            }

            // A UID outside 0 to 65535 is refused before the cast to UInt16, so it cannot wrap
            // onto another configuration.
            if ( uid < UInt16.MinValue || uid > UInt16.MaxValue || !this.offlineDevicesConfig.DeleteConfiguration( ( UInt16 ) uid ))
            {
                Console.WriteLine( "Failed to delete any device configuration with UID {0}.", uid );
                return;
            }

            Console.WriteLine( "Deleted device configuration with UID {0}.", uid );
        }

        private readonly IConfiguresOfflineDevices offlineDevicesConfig;
    }
}
