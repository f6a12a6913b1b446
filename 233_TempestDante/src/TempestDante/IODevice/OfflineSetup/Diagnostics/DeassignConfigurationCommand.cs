/*
 * Defines the DEASSIGN console command. It takes the UID of an offline device configuration and
 * asks the shared offline-devices configuration to remove the assignment held there, then prints
 * whether that worked. The command is exported through MEF as an IOfflineSetupCommand, so the
 * offline setup command level can collect it and add the Cmd built here.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;

    [ Export( typeof( IOfflineSetupCommand )) ]
    [ PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class DeassignConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return ( new Cmd( "DEASSIGN", 
                              "Unmakes an existing assignment between an offline configuration and a device.",
                              Execute, 
                              new MandatoryArgument( UidArgument,
                                                     "UID (int) of the offline device configuration at which an assignment is to be unmade." )));
        }

        private void Execute( UserArgumentValues arguments )
        {
            int uid;

            // When the uid value cannot be obtained as an Int32, the command ends here without
            // printing anything of its own.
            if ( !arguments.GetInt32ValueForArgument( UidArgument, out uid ))
            {
                return;
            }

            // A UID outside the UInt16 range is refused before the cast, so it cannot wrap. A
            // false result means no assignment was removed.
            if ( uid < UInt16.MinValue || uid > UInt16.MaxValue || !OfflineDevicesConfig.DeassignConfiguration(( UInt16 ) uid ))
            {
                Console.WriteLine( "Failed to unmake any assignment with UID {0}.", uid );
                return;
            }

            // This line is reached only when the UID was in range and DeassignConfiguration
            // returned true.
            Console.WriteLine( "Unmade assignment at {0}.", uid );
        }
    }
}
