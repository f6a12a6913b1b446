/*
 * Defines the DEASSIGN console command, exported through MEF so the offline setup command level
 * can collect it. The command reads a mandatory UID and asks the imported offline device
 * configuration service to remove the assignment at that UID. It prints either a success line or a
 * failure line. It uses the base class's imported OfflineDevicesConfig property, so MEF must
 * satisfy that import before Execute runs.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IOfflineSetupCommand ) )]
    internal sealed class DeassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        public DeassignCommand() {
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// Binds the command name, its help text and Execute, with the UID as the only argument.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd() {
            return new Cmd( "DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.", Execute,
                new MandatoryArgument( OfflineSetupCommandBase.UidArgument, "UID (int) of the offline device configuration at which an assignment is to be unmade." )
            );
        }

        #endregion

        private void Execute( UserArgumentValues arguments ) {
            int uid;

            // A missing or non-integer UID ends the command here without printing anything.
            if( !arguments.GetInt32ValueForArgument( OfflineSetupCommandBase.UidArgument, out uid ) )
                return;

            // UIDs outside 0..65535 are refused before the cast, so they cannot wrap onto another.
            if( uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration( (ushort) uid ) ) {
                // This one message covers both a UID outside 0..65535 and a false result from
                // DeassignConfiguration.
                Console.WriteLine( "Failed to unmake any assignment with UID {0}.", uid );
                return;
            }

            Console.WriteLine( "Unmade assignment at {0}.", uid );
        }
    }
}
