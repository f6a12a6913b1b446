/*
 * Defines the DELete console command, which removes an offline device configuration by UID. MEF
 * builds the command through its importing constructor and passes in the configuration service.
 * The base class also declares an imported OfflineDevicesConfig property, but Execute calls only
 * the constructor-supplied field. Execute parses the UID, checks that it fits a ushort, calls
 * DeleteConfiguration and prints the outcome.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IOfflineSetupCommand ) )]
    internal sealed class DeleteCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Set once by the importing constructor; Execute reads this field for every deletion.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        /// <summary>
        /// MEF calls this private constructor because of the attribute, supplying the exported
        /// configuration service.
        /// </summary>
        [ImportingConstructor]
        private DeleteCommand( IConfiguresOfflineDevices offlineDevicesConfig ) {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// The UID is the single mandatory argument; Execute reads it under the same shared name.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd() {
            return new Cmd( "DELete", "Deletes an existing device configuration (unmakes any link in the process).", Execute,
                new MandatoryArgument( UidArgument, "UID (int) of the configuration to be deleted." ) );
        }

        #endregion

        private void Execute( UserArgumentValues arguments ) {
            int uid;

            // When the UID is absent or is not an int, the method returns silently.
            if( !arguments.GetInt32ValueForArgument( OfflineSetupCommandBase.UidArgument, out uid ) )
                return;

            // A UID outside 0..65535 is refused before the cast to ushort, so it cannot wrap onto
            // a different configuration.
            if( uid < ushort.MinValue || uid > ushort.MaxValue || !this.offlineDevicesConfig.DeleteConfiguration( (ushort) uid ) ) {
                // This is reached both for an out-of-range UID and when DeleteConfiguration
                // returns false.
                Console.WriteLine( "Failed to delete any device configuration with UID {0}.", uid );
                return;
            }

            Console.WriteLine( "Deleted device configuration with UID {0}.", uid );
        }
    }
}
